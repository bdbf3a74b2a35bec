/*
 * Runs a level script: an ordered list of RoseScriptInstruction objects that Execute steps through
 * each frame. The script keeps slot tables of 30 objects and 30 characters, which instructions
 * fill and read by index, plus character sub-scripts that instructions hand to characters.
 * Instructions call back into the helpers here. The waiting helpers use InstructionStarted so
 * their action is issued only on the first call, and later calls just poll until it is done.
 * Cancel stops a script permanently, while Reset and Restart rewind it.
 */
namespace Rasternauts.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Calranix.BMaxStream;
    using Microsoft.Xna.Framework;
    using AllaLin;

    internal class RoseScript
    {
        /// <summary>
        /// Fixes the size of both slot tables. Indices outside 0 to 29 make the slot helpers return
        /// false or null.
        /// </summary>
        private const int DimSize = 30;

        internal string Name;

        /// <summary>
        /// Points at the instruction to run. It is kept across frames so that a Blocking
        /// instruction is retried on the next frame.
        /// </summary>
        private int _CurrentInstruction;
        private bool _Restart;
        
        internal int Timer;
        internal bool Finished;
        
        /// <summary>
        /// One flag is shared by all waiting helpers. Since only one instruction runs at a time,
        /// each helper clears it when it stops waiting.
        /// </summary>
        internal bool InstructionStarted;
        
        /// <summary>
        /// Once Cancel sets this, Execute returns immediately; no method here clears it.
        /// </summary>
        internal bool Cancelled;

        private List<RoseScriptInstruction> _Instructions = new List<RoseScriptInstruction>();

        private RoseObject[] _Objects = new RoseObject[DimSize];
        private RoseCharacter[] _NPCs = new RoseCharacter[DimSize];

        private List<RoseCharScript> _CharScripts = new List<RoseCharScript>();

        internal RoseScript(string name)
        {
            this.Name = name;
        }

        internal void AddInstruction(RoseScriptInstruction instruction)
        {
            this._Instructions.Add(instruction);
        }

        internal void Execute(int time, RoseEngine engine)
        {
            if (this.Cancelled)
            {
                return;
            }

            // Starting from Complete lets the loop begin. It keeps running instructions within one
            // frame until one returns something else, the list ends, or the script is cancelled.
            InstructionResponse operationResponse = InstructionResponse.Complete;

            // This is cleared before the loop, so only a Restart called by this frame's
            // instructions rewinds the script afterwards.
            this._Restart = false;

            while (this._CurrentInstruction < this._Instructions.Count &&
                operationResponse == InstructionResponse.Complete &&
                !this.Cancelled)
            {
                operationResponse = this._Instructions[this._CurrentInstruction].Execute(time, engine, this);

                switch (operationResponse)
                {
                    case InstructionResponse.Complete:
                        // Only Complete advances the index. Blocking or Failed leaves it on the
                        // same instruction.
                        this._CurrentInstruction++;
                        break;
                }
            }

            // Both Complete and Failed end the script. Only Blocking leaves it running to resume
            // at the same instruction next frame.
            if (operationResponse != InstructionResponse.Blocking)
            {
                // A cancel during the loop also arrives here with Complete, so a cancelled script
                // ends up marked finished.
                this.Finished = true;
            }

            // Unlock the player if the script fails
            if (operationResponse == InstructionResponse.Failed)
            {
                engine.Player.SetState(true);
            }

            // Restart overrides the finished mark. For example, a script whose last instruction
            // calls Restart runs again from instruction 0 on the next frame.
            if (this._Restart == true)
            {
                this._CurrentInstruction = 0;
                this.Finished = false;
            }
        }

        internal void Restart()
        {
            this._Restart = true;
        }

        #region Objects

        internal bool DimObjects(int objects)
        {
            return true;
        }

        internal bool CreateObject(RoseEngine engine, int index, RoseObjectType objectType, float[] vars)
        {
            bool result = false;

            // An out-of-range index stores nothing and returns false. A null from
            // RoseObject.Create clears the slot and also returns false.
            if (index >= 0 && index < this._Objects.Length)
            {
                this._Objects[index] = RoseObject.Create(objectType, vars);

                if (this._Objects[index] != null)
                {
                    result = true;
                    
                    // Only objects that were created successfully are handed to the object
                    // manager.
                    engine.ObjectManager.AddObject(this._Objects[index]);
                }
            }

            return result;
        }

        internal bool GetObject(RoseEngine engine, int index, int areaID, int objectNumber)
        {
            bool result = false;

            if (index >= 0 && index < this._Objects.Length)
            {
                RoseArea area = engine.Level.GetArea(areaID);

                if (area != null)
                {
                    // Unlike CreateObject, nothing is added to the object manager here; the slot
                    // just refers to the area's object.
                    this._Objects[index] = area.GetObject(objectNumber);

                    if (this._Objects[index] != null)
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null both for an out-of-range index and for an empty slot, so callers must
        /// check.
        /// </summary>
        internal RoseObject UseObject(int index)
        {
            RoseObject obj = null;

            if (index >= 0 && index < this._Objects.Length)
            {
                obj = this._Objects[index];
            }

            return obj;
        }

        #endregion

        #region NPCs

        internal bool DimNPCs(int npcs)
        {
            return true;
        }

        internal bool CreateNPC(RoseEngine engine, int index, RoseCharacterType charType, Byte subType, float x, float y, bool checkPlayer = false)
        {
            bool result = false;

            if (index >= 0 && index < this._NPCs.Length)
            {
                // With checkPlayer, a Player-type NPC swaps sub-type 0 with the player's own
                // character. For example, with the player as character 3, a request for 3 gives 0,
                // a request for 0 gives 3, and 5 stays 5.
                if (checkPlayer && charType == RoseCharacterType.Player)
                {
                    if (subType == engine.Player.Character)
                    {
                        subType = 0;
                    }
                    else if (subType == 0)
                    {
                        subType = (Byte)engine.Player.Character;
                    }
                }

                this._NPCs[index] = RoseCharacter.Create(charType, subType);

                if(this._NPCs[index] != null)
                {
                    result = true;

                    engine.ObjectManager.AddNPC(this._NPCs[index]);

                    this._NPCs[index].SetPosition(new Vector2(x, y));
                }
            }

            return result;
        }

        internal bool GetNPC(RoseEngine engine, int index, int areaID, int npcNumber)
        {
            bool result = false;

            if (index >= 0 && index < this._NPCs.Length)
            {
                RoseArea area = engine.Level.GetArea(areaID);

                if (area != null)
                {
                    this._NPCs[index] = area.GetNPC(npcNumber);

                    if (this._NPCs[index] != null)
                    {
                        result = true;
                    }
                }
            }
            
            return result;
        }

		internal bool GetPlayer(RoseEngine engine, int index)
		{
			bool result = false;

            if(index >=0 && index < this._NPCs.Length)
            {
                // Puts the live player in an NPC slot so that NPC instructions can act on the
                // player through the same index.
                this._NPCs[index] = engine.Player;

                result = true;
            }

			return result;
		}

        internal RoseCharacter UseNPC(int index)
        {
            RoseCharacter npc = null;

            if (index >= 0 && index < this._NPCs.Length)
            {
                npc = this._NPCs[index];
            }

            return npc;
        }

        #endregion

        #region Characters
        
        /// <summary>
        /// Returns true while the caller should keep waiting. The first call assigns the character
        /// script, skipping the assignment when the index is out of range, and later calls only
        /// check HasScript. Without wait it returns false at once and clears InstructionStarted.
        /// </summary>
        internal bool SetCharScript(RoseCharacter npc, int script, bool wait)
        {
            bool result = false;

            if (!this.InstructionStarted)
            {
                if (script >= 0 && script < this._CharScripts.Count)
                {
                    npc.Script = this._CharScripts[script];
                }

                this.InstructionStarted = true;
            }

            if (wait && npc.HasScript)
            {
                result = true;
            }
            else
            {
                this.InstructionStarted = false;
            }

            return result;
        }

        /// <summary>
        /// Follows the same once-then-poll pattern: speech starts only on the first call, and the
        /// result stays true while the character is speaking and wait is set.
        /// </summary>
        internal bool SetCharSpeech(RoseEngine engine, RoseCharacter npc, int id, bool requireInput, bool wait)
        {
            bool result = false;

            if (!this.InstructionStarted)
            {
                npc.Talk(engine, true, id, requireInput);

                this.InstructionStarted = true;
            }

            if (wait && npc.Speaking)
            {
                result = true;
            }
            else
            {
                InstructionStarted = false;
            }

            return result;
        }

        /// <summary>
        /// A pure poll with no start step, returning true while the character is still speaking.
        /// </summary>
        internal bool WaitCharSpeech(RoseCharacter npc)
        {
            bool result;

            if (npc.Speaking)
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }
        
        #endregion

        #region Camera

        /// <summary>
        /// The camera target, snap and speed are set once. With wait set, this returns true until
        /// Camera.InPosition becomes true.
        /// </summary>
        internal bool MoveCamera(RoseEngine engine, Vector2 position, float speed, bool snap, bool wait)
        {
            bool result = false;

            if (!this.InstructionStarted)
            {
                engine.World.Camera.SetTargetPosition(position, snap, speed);
                this.InstructionStarted = true;
            }

            if (wait && !engine.World.Camera.InPosition)
            {
                result = true;
            }
            else
            {
                InstructionStarted = false;
            }

            return result;
        }

        internal bool CameraTrack(RoseEngine engine, RoseObject obj, bool snap, bool wait)
        {
            bool result = false;

            if (!this.InstructionStarted)
            {
                engine.World.SetCameraTrack(obj, snap);

                this.InstructionStarted = true;
            }

            if (wait && !engine.World.Camera.InPosition)
            {
                result = true;
            }
            else
            {
                InstructionStarted = false;
            }

            return result;
        }

        internal bool CameraTrackSecond(RoseEngine engine, RoseObject obj, bool lockX, bool lockY)
        {
            if (!this.InstructionStarted)
            {
                engine.World.Camera.SetSecondaryTrackObject(obj.Visual, lockX, lockY);
            }

            return false;
        }

        /// <summary>
        /// The index is checked before use, so an out-of-range index returns false and does
        /// nothing. An empty slot is passed on to CameraTrack as it is.
        /// </summary>
        internal bool CameraTrackNPC(RoseEngine engine, int npc, bool snap, bool wait)
        {
            return (npc >= 0 && npc < this._NPCs.Length &&
                CameraTrack(engine, this._NPCs[npc], snap, wait));
        }

        internal bool CameraTrackSecondNPC(RoseEngine engine, int npc, bool lockX, bool lockY)
        {
            return (npc >= 0 && npc < this._NPCs.Length &&
                CameraTrackSecond(engine, this._NPCs[npc], lockX, lockY));
        }

        internal bool CameraTrackObject(RoseEngine engine, int obj, bool snap, bool wait)
        {
            return (obj >= 0 && obj < this._Objects.Length &&
                CameraTrack(engine, this._Objects[obj], snap, wait));
        }

        /// <summary>
        /// Tracking the player needs no slot; the engine's player is used directly.
        /// </summary>
        internal bool CameraTrackPlayer(RoseEngine engine, bool snap, bool wait)
        {
            return CameraTrack(engine, engine.Player, snap, wait);
        }

        #endregion
        
        /// <summary>
        /// Frees every stored character from its script and speech, resets all character
        /// sub-scripts, and then clears the slots and position through Reset. Cancelled is set
        /// last, so any later Execute returns at once.
        /// </summary>
        internal void Cancel()
        {
            for (int i = 0; i < DimSize; i++)
            {
                RoseCharacter npc = this._NPCs[i];

                if (npc != null)
                {
                    npc.RemoveScript();
                    npc.CancelSpeech();
                }
            }

            foreach(RoseCharScript script in this._CharScripts)
            {
                script.Reset();
            }

            this.Reset();
            this.InstructionStarted = false;
            
            this.Cancelled = true;
        }

        /// <summary>
        /// Rewinds to the first instruction and empties all 60 slots. Cancelled, InstructionStarted
        /// and the character sub-scripts are left untouched.
        /// </summary>
        internal void Reset()
        {
            this.Finished = false;
            this._CurrentInstruction = 0;

            for (int i = 0; i < DimSize; i++)
            {
                this._Objects[i] = null;
                this._NPCs[i] = null;
            }

            this.Timer = 0;
        }

        /// <summary>
        /// The stream holds the name string, an int count followed by that many instructions, then
        /// an int count followed by that many character scripts.
        /// </summary>
        internal static RoseScript Load(BMaxStream stream)
        {
            string name = stream.ReadString();

            RoseScript script = new RoseScript(name);

            int length = stream.ReadInt();

            for (int i = 0; i < length; i++)
            {
                script.AddInstruction(RoseScriptInstruction.Load(stream));
            }

            length = stream.ReadInt();

            for (int i = 0; i < length; i++)
            {
                script._CharScripts.Add(RoseCharScript.Load(stream));
            }

            return script;
        }
    }
}
