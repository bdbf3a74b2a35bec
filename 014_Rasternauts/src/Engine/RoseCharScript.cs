/*
 * Holds an ordered list of character instructions read from a stream and steps through them on
 * each Execute call. A cursor, a timer and a started flag carry over between calls, so an
 * instruction that blocks is resumed rather than restarted. Reset rewinds all of that state so the
 * same script can run again.
 */
using System.Collections.Generic;

using Calranix.BMaxStream;

namespace Rasternauts.Engine
{
    internal class RoseCharScript
    {
        /// <summary>
        /// Instructions run in list order. _CurrentInstruction is the index of the next one to run
        /// and keeps its value between Execute calls.
        /// </summary>
        private List<RoseCharInstruction> _Instructions = new List<RoseCharInstruction>();
        private string _Name;
        private int _CurrentInstruction = 0;

        /// <summary>
        /// Timer and InstructionStarted are not read here; instructions use them through the script
        /// passed to their Execute, and Reset zeroes both.
        /// </summary>
        internal int Timer;
        internal bool Finished;
        internal bool InstructionStarted;

        internal RoseCharScript(string name)
        {
            _Name = name;
        }

        internal void AddInstruction(RoseCharInstruction instruction)
        {
            _Instructions.Add(instruction);
        }

        /// <summary>
        /// Runs instructions back to back while each reports Complete. With A, B and C where B
        /// returns Blocking, one call runs A and B, leaves the cursor on B and returns false; the
        /// next call starts again at B.
        /// </summary>
        internal bool Execute(int time, RoseEngine engine, RoseCharacter npc)
        {
            var response = InstructionResponse.Complete;
            while (_CurrentInstruction < _Instructions.Count && response == InstructionResponse.Complete)
            {
                response = _Instructions[_CurrentInstruction].Execute(time, engine, npc, this);
                if (response == InstructionResponse.Complete)
                {
                    ++_CurrentInstruction;
                }
            }

            // Blocking means the current instruction is still running. Any other response, or
            // running out of instructions, marks the script finished.
            if (response != InstructionResponse.Blocking)
            {
                Finished = true;
            }

            return Finished;
        }

        internal void Reset()
        {
            Finished = false;
            InstructionStarted = false;
            _CurrentInstruction = 0;
            Timer = 0;
        }

        /// <summary>
        /// Stream layout is the name string, an instruction count, then that many instructions read
        /// in sequence, so the reads must match the writer's order.
        /// </summary>
        internal static RoseCharScript Load(BMaxStream stream)
        {
            var name = stream.ReadString();
            var script = new RoseCharScript(name);

            int instructions = stream.ReadInt();
            for (int i = 0; i < instructions; i++)
            {
                script.AddInstruction(RoseCharInstruction.Load(stream));
            }

            return script;
        }
    }
}
