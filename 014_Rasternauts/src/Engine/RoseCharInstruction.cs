/*
 * Runs one step of a character script, read from a stream as an upper-cased action name, a
 * duration and its float values. Execute performs the action and then returns Blocking, Complete
 * or Failed. The script's shared Timer and InstructionStarted fields carry state between
 * successive calls for the same step.
 */
using System;
using Microsoft.Xna.Framework;
using Calranix;
using Calranix.BMaxStream;
using AllaLin;
using Calranix.Pool;
using Calranix.LanviVio;
using RenraLor;
using Calranix.Action;
using Calranix.Speech;

namespace Rasternauts.Engine
{
    internal class RoseCharInstruction
    {
        private const string ActionReset = "RESET";
        private const string ActionPosition = "POSITION";
        private const string ActionOrientation = "ORIENTATION";
        private const string ActionTalk = "TALK";
        private const string ActionWait = "WAIT";
        private const string ActionDestroy = "DESTROY";        

        private string _Action;
        private int _Time;
        private float[] _Vars;

        /// <summary>
        /// Pads vars to at least four entries so Execute can read indexes 0 to 3 without checking.
        /// For example, {a, b} becomes {a, b, 0, 0}, while an array of four or more values is kept
        /// as is.
        /// </summary>
        internal RoseCharInstruction(string action, float[] vars, int time = 0)
        {
            _Action = action;
            _Time = time;
            if (vars.Length > 3) _Vars = vars;
            else
            {
                _Vars = new float[4];
                for (int i = 0; i < vars.Length; i++) _Vars[i] = vars[i];
            }
        }
        internal InstructionResponse Execute(int time, RoseEngine engine, RoseCharacter npc, RoseCharScript script)
        {
            InstructionResponse response;
            bool valid = true;
            bool blocking = false;

            switch (_Action)
            {
                case ActionReset: npc.Reset(); break;
                case ActionPosition: npc.SetPosition(new Vector2(_Vars[0], _Vars[1])); break;
                case ActionOrientation: npc.Orientation = Angle.FromDegrees((float)_Vars[0]); break;
                case ActionDestroy: npc.SetDefeated(engine, (CharacterDefeated)((int)_Vars[1])); break;
                case ActionTalk:
                    // Talk is issued only once per step, guarded by InstructionStarted. Later
                    // calls just block while the character is still speaking, when the fourth
                    // value is positive.
                    if (!script.InstructionStarted)
                    {
                        npc.Talk(engine, true, (int)_Vars[1], _Vars[2] > 0);
                        script.InstructionStarted = true;
                    }
                    if (_Vars[3] > 0 && npc.Speaking) blocking = true;
                    break;
                case ActionWait: /* Do nothing */ break;
                // Any other name is resolved by the character, and an unknown name fails the step.
                default:
                    int actionNo = npc.ParseActionName(_Action);
                    if (actionNo >= 0)
                        valid = npc.ExecuteScriptInstruction(actionNo, _Vars, ref blocking);                    
                    else
                        valid = false;
                    break;                    
            }
            // If the action did not block, a positive time is waited out. Otherwise the step
            // follows the character's current action, and with neither the step fails.
            if (valid && !blocking)                
            {
                if (_Time > 0) blocking = Wait(time, script);
                else if (npc.HasAction)
                {
                    if (npc.CanInterruptAction) blocking = false;
                    else blocking = true;
                }
                else valid = false;                
            }             

            if (valid)
            {
                if (blocking) response = InstructionResponse.Blocking;                
                else
                {
                    response = InstructionResponse.Complete;
                    // Clearing the flag lets the next TALK step start its speech.
                    script.InstructionStarted = false;
                }
            }
            else response = InstructionResponse.Failed;
            return response;
        }

        /// <summary>
        /// The first call loads _Time into script.Timer and later calls subtract the frame time.
        /// For example, 40 with 16 ms frames gives 40, 24, 8, then -8, which ends the wait and
        /// makes the next wait reload.
        /// </summary>
        private bool Wait(int time, RoseCharScript script)
        {
            bool flag = false;
            if (script.Timer <= 0) script.Timer = _Time;
            else script.Timer = script.Timer - time;
            if (script.Timer > 0) flag = true;
            return flag;
        }

        internal static RoseCharInstruction Load(BMaxStream stream)
        {
            // Upper-casing and trimming let names match the action constants; the count is one
            // byte, so there are at most 255 values.
            string action = stream.ReadString().ToUpperInvariant();
            action = action.Trim();
            int time = stream.ReadInt();
            int numVars = stream.ReadByte();
            float[] vars = new float[numVars];
            for (int i = 0; i < numVars; i++)
                vars[i] = stream.ReadFloat();
            return new RoseCharInstruction(action, vars, time);
        }
    } // End of Class
} // End of Namespace
