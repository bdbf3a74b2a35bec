/*
 * Represents one script step as a category, an operation code and a float argument array, and
 * carries it out against the engine and the running script. Load reads the header bytes and the
 * floats from a stream and builds the instruction. Execute then picks the action by category first
 * and operation second, and turns the outcome into Complete, Blocking or Failed. Booleans travel
 * as floats tested with > 0, and ids as floats truncated by an int cast. Wait keeps its countdown
 * on the script's Timer, so that value carries over between calls.
 */
using Calranix;
using Calranix.BMaxStream;
using Calranix.LanviVio;
using AllaLin;
using Microsoft.Xna.Framework;

namespace Rasternauts.Engine
{
    class RoseScriptInstruction
    {
        #region Instruction
        /// <summary>
        /// Category of an instruction. Execute switches on it first, so the same InstructionID
        /// means different things under different categories. Load reads it from a single byte.
        /// </summary>
        internal enum InstructionType
        {
            Script,
            Engine,
            Level,
            Checkpoint,
            Flag,
            Area,
            Object,
            NPC,
            Camera,
            Game,
            Boss,
            World,
            Event,
            Liquid
        }

        /// <summary>
        /// Operation codes, grouped by tens per area of use; the trailing comments give the order
        /// of arguments in Vars. Values must stay under 256 because Load reads them as one byte.
        /// </summary>
        internal enum InstructionID
        {
            // generic
            Set = 0,         //  -
            Reset = 1,       //  -
            Update = 2,      //  -
            ResetTime = 3,   //  -
            // dim, create, get
            Dim = 10,        //  Amount
            Create = 11,     //  ID | Define | ...
            Get = 12,        //  Type | ID | Instance
            GetPlayer = 13,  //  ID
            // script
            Wait = 20,       //  Secs
            Restart = 21,    //  -
            Cancel = 22,     //  ScriptNum
            // area
            SetArea = 30,    //  Area Number
            // object/npc
            State = 40,      //  State
            Toggle = 41,     //  -
            Weapon = 42,     //  WeaponNum
            Position = 50,   //  X | Y
            Orientation = 51,//  Degrees
            Destroy = 52,    //  Method
            WatchPlayer = 53,//  Toggle
            Hide = 54,     //  Toggle
            // level
            End = 60,        //  Method | Transition | NextLevel
            CompleteGame = 61, // -
            // npc (scripted)
            NPCScript = 70,  //  ScriptNum
            WaitScript = 71, //  -
            CancelScript = 72,//  -
            Talk = 80,       //  Speech | dismissable | forceReply
            WaitTalk = 81,   //  -
            // camera
            Move = 90,       //  X | Y | Time | Wait | TargetPos
            NPC = 91,        //  NPC | Wait | Track | isSecondary
            Object = 92,     //  Object | Wait | Track
            Player = 93,     //  Wait | Track
            FocusArea = 94,  //  Toggle
            Offset = 95,     //  OffsetX | OffsetY
            SecondaryNPC = 96,//  NPC | Wait | Track
            // game
            Character = 100, //  Character
            // character swap
            Teleport = 110,   //  TransOut | TransIn
            // world
            TempAreaLock = 120, // minX | minY | maxX | maxY
            ClearTempAreaLock = 121, // 
            Sound = 122,     //  SoundType|Instance
            Rumble = 123,    //  Player|Level
            // liquid
            Change = 130,    //  Liquid|Id|Width|Height|Level|Speed
            Start = 131,     //  Liquid|Id|Width|Height
            Stop = 132,      //  Liquid|Id|Width|Height
            // event
            Fade = 201,      //  Fade|Duration
            Ambient = 202,   //  Ambient Theme
            Music = 203,     //  Music Theme
            SkipScene = 204, //  CutsceneID | TransitionType
            RejectPause = 205,//  Wash
        }
        #endregion

        readonly private InstructionType Type;
        readonly private InstructionID Instruction;
        /// <summary>
        /// Argument values, at least six long after the constructor, so indexes 0 to 5 can be read
        /// without range checks.
        /// </summary>
        readonly private float[] Vars;

        #region Constructors
        /// <summary>
        /// RoseScriptInstruction - single script trigger, condition, action or response
        /// </summary>
        internal RoseScriptInstruction(InstructionType type, InstructionID instruction, float[] vars)
        {
            Type = type;
            Instruction = instruction;
            // Arrays of six or more are kept as given; shorter ones are copied into a zeroed
            // six-slot array. E.g. {3, 1} becomes {3, 1, 0, 0, 0, 0}, so unused trailing arguments
            // read as 0, which is false for flags.
            if (vars.Length > 5)
            {
                Vars = vars;
            }
            else
            {
                Vars = new float[6];
                for (int i = 0; i < vars.Length; i++)
                {
                    Vars[i] = vars[i];
                }
            }
        }
        #endregion

        #region Execute
        /// <summary>
        /// Execute - addresses one instruction of the ROSE script language
        /// </summary>
        internal InstructionResponse Execute(int time, RoseEngine engine, RoseScript script)
        {
            InstructionResponse response;
            // success stays true unless an action reports failure or its target is missing. Only
            // actions that must keep the script waiting set blocking. Together the two decide the
            // response at the end.
            bool success = true;
            bool blocking = false;
            RoseObject tempObject;
            RoseCharacter tempChar;
            RoseLiquid tempLiquid;

            switch (Type)
            {
                case InstructionType.Script:
                    switch (Instruction)
                    {
                        case InstructionID.Wait:
                            // Wait returns true while the countdown on script.Timer is still
                            // running.
                            blocking = Wait(time, script);
                            break;
                        case InstructionID.Restart:
                            script.Restart();
                            break;
                        case InstructionID.Cancel:
                            engine.CancelScript((int)Vars[0]);
                            break;
                        case InstructionID.Set:
                            // Set under Script starts another script by number rather than setting
                            // a value.
                            engine.AddScript((int)Vars[0]);
                            break;
                        default:
                            break;
                    }
                    break;
                case InstructionType.Engine:
                    switch (Instruction)
                    {
                        case InstructionID.ResetTime:
                            engine.Score.ResetTime();
                            break;
                        case InstructionID.SetArea:
                            success = engine.SetArea((int)Vars[0]);
                            break;
                        default:
                            break;
                    }
                    break;
                case InstructionType.Level:
                    switch (Instruction)
                    {
                        case InstructionID.Reset:
                            engine.Level.Reset();
                            break;
                        case InstructionID.End:
                            // Vars[0] is the end action, Vars[1] the transition, truncated to a
                            // byte, and Vars[2] the next level.
                            engine.CompleteLevel(LevelEndMethod.Script, (LevelEndAction)(int)Vars[0], (byte)Vars[1], (int)Vars[2]);
                            break;
                        case InstructionID.CompleteGame:
                            // Completing the game uses fixed arguments: no action, transition 0
                            // and next level -1.
                            engine.CompleteLevel(LevelEndMethod.CompleteGame, LevelEndAction.None, 0, -1);
                            break;
                        default:
                            break;
                    }
                    break;
                case InstructionType.Checkpoint:
                    switch (Instruction)
                    {
                        case InstructionID.Set:
                            success = engine.SetCurrentCheckpoint((int)Vars[0]);
                            break;
                        case InstructionID.Reset:
                            // Reset reloads the checkpoint numbered in Vars[0], with the second
                            // argument passed as true.
                            success = engine.LoadCheckpoint((int)Vars[0], true);
                            break;
                        default:
                            break;
                    }
                    break;
                case InstructionType.Flag:
                    switch (Instruction)
                    {
                        case InstructionID.Set:
                            // Vars[2] > 0 turns the third float into a bool, so 1 gives true and 0
                            // or any negative value gives false.
                            success = engine.Level.SetFlag((int)Vars[0], (int)Vars[1], Vars[2] > 0.0f);
                            break;
                        case InstructionID.Reset:
                            success = engine.Level.ResetFlag((int)Vars[0]);
                            break;
                        case InstructionID.Update:
                            success = engine.Level.UpdateFlag((int)Vars[0], engine);
                            break;
                        default:
                            break;
                    }
                    break;
                case InstructionType.Area:
                    switch (Instruction)
                    {
                        case InstructionID.Reset:
                            // success comes from ResetArea only; the SetArea result below is not
                            // used.
                            success = engine.Level.ResetArea((int)Vars[0]);
                            // if the current area was changed, reset the environment
                            if ((int)Vars[0] == engine.Area)
                            {
                                // Resetting the area the engine is currently in calls SetArea
                                // again on the same number, so the current environment is set up
                                // afresh.
                                engine.SetArea((int)Vars[0]);
                            }
                            break;
                        case InstructionID.Set:
                            success = engine.SetArea((int)Vars[0]);
                            break;
                        default:
                            break;
                    }
                    break;
                case InstructionType.Object:
                    switch (Instruction)
                    {
                        case InstructionID.Dim:
                            success = script.DimObjects((int)Vars[0]);
                            break;
                        case InstructionID.Get:
                            success = script.GetObject(engine, (int)Vars[0], (int)Vars[1], (int)Vars[2]);
                            break;
                        case InstructionID.Create:
                            // Vars[0] is the script's object slot and Vars[1] the object type. The
                            // values from index 2 on are passed through ArrayExtension.SliceLast
                            // as type-specific data.
                            success = script.CreateObject(engine, (int)Vars[0], (RoseObjectType)(int)Vars[1], ArrayExtension.SliceLast<float>(Vars, 2));
                            break;
                        default:
                            // Every other object operation acts on the object stored in script
                            // slot Vars[0], so its own arguments start at Vars[1]. An empty slot
                            // makes the instruction fail.
                            tempObject = script.UseObject((int)Vars[0]);
                            if (tempObject != null)
                            {
                                switch (Instruction)
                                {
                                    case InstructionID.Reset:
                                        tempObject.Reset();
                                        break;
                                    case InstructionID.State:
                                        tempObject.SetState(Vars[1] > 0.0f);
                                        break;
                                    case InstructionID.Toggle:
                                        tempObject.ToggleState();
                                        break;
                                    case InstructionID.Position:
                                        tempObject.SetPosition(new Vector2(Vars[1], Vars[2]));
                                        break;
                                    case InstructionID.Destroy:
                                        tempObject.Destroy(engine);
                                        break;
                                    case InstructionID.Orientation:

                                        break;
                                }
                            }
                            else
                            {
                                success = false;
                            }
                            break;
                    }
                    break;
                case InstructionType.NPC:
                    switch (Instruction)
                    {
                        case InstructionID.Dim:
                            success = script.DimNPCs((int)Vars[0]);
                            break;
                        case InstructionID.Get:
                            success = script.GetNPC(engine, (int)Vars[0], (int)Vars[1], (int)Vars[2]);
                            break;
                        case InstructionID.GetPlayer:
                            success = script.GetPlayer(engine, (int)Vars[0]);
                            break;
                        case InstructionID.Create:
                            // Vars[2] is truncated to a byte, Vars[3] and Vars[4] are passed as
                            // floats, and Vars[5] > 0 becomes the final flag.
                            success = script.CreateNPC(engine, (int)Vars[0], (RoseCharacterType)(int)Vars[1], 
                                (byte)Vars[2], Vars[3], Vars[4], Vars[5] > 0.0f);
                            break;
                        default:
                            // As with objects, the NPC comes from script slot Vars[0], and a
                            // missing one fails the instruction.
                            tempChar = script.UseNPC((int)Vars[0]);
                            if (tempChar != null)
                            {
                                switch (Instruction)
                                {
                                    case InstructionID.Reset:
                                        tempChar.Reset();
                                        break;
                                    case InstructionID.State:
                                        tempChar.SetState(Vars[1] > 0.0f);
                                        break;
                                    case InstructionID.Weapon:
                                        tempChar.SetWeapon((int)Vars[1]);
                                        break;
                                    case InstructionID.Position:
                                        tempChar.SetPosition(new Vector2(Vars[1], Vars[2]));
                                        break;
                                    case InstructionID.Orientation:
                                        // The orientation is given in degrees and converted to an
                                        // Angle.
                                        tempChar.Orientation = Angle.FromDegrees(Vars[1]);
                                        break;
                                    case InstructionID.Destroy:
                                        tempChar.SetDefeated(engine, (CharacterDefeated)(int)Vars[1]);
                                        break;
                                    case InstructionID.WatchPlayer:
                                        tempChar.FacePlayer = Vars[1] > 0.0f;
                                        break;
                                    case InstructionID.Hide:
                                        tempChar.SetHidden(Vars[1] > 0.0f);
                                        break;
                                    case InstructionID.NPCScript:
                                        // The script keeps waiting for as long as SetCharScript
                                        // returns true.
                                        blocking = script.SetCharScript(tempChar, (int)Vars[1], Vars[2] > 0.0f);
                                        break;
                                    case InstructionID.WaitScript:
                                        // Blocks for as long as the NPC still has a script, so the
                                        // calling script waits until that script ends.
                                        blocking = tempChar.HasScript;
                                        break;
                                    case InstructionID.CancelScript:
                                        tempChar.RemoveScript();
                                        break;
                                    case InstructionID.Talk:
                                        // Vars[1] is not read here. The speech number comes from
                                        // Vars[2], and Vars[3] and Vars[4] become the two flags.
                                        blocking = script.SetCharSpeech(engine, tempChar, (int)Vars[2], Vars[3] > 0.0f, Vars[4] > 0.0f);
                                        break;
                                    case InstructionID.WaitTalk:
                                        blocking = script.WaitCharSpeech(tempChar);
                                        break;
                                    case InstructionID.Teleport:
                                        // Vars[1] and Vars[2] become the transition-out and
                                        // transition-in flags, and a false result fails the
                                        // instruction.
                                        success = tempChar.Teleport(engine, Vars[1] > 0.0f, Vars[2] > 0.0f);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                success = false;
                            }
                            break;
                    }
                    break;
                case InstructionType.Camera:
                    switch (Instruction)
                    {    
                        case InstructionID.Move:
                            // Moves to (Vars[0], Vars[1]) over Vars[2]. Vars[3] and Vars[4] are
                            // the wait and target-position flags, and the returned value decides
                            // blocking.
                            blocking = script.MoveCamera(engine, new Vector2(Vars[0], Vars[1]), Vars[2], Vars[3] > 0.0f, Vars[4] > 0.0f);
                            break;
                        case InstructionID.NPC:
                            blocking = script.CameraTrackNPC(engine, (int)Vars[0], Vars[1] > 0.0f, Vars[2] > 0.0f);
                            break;
                        case InstructionID.Object:
                            blocking = script.CameraTrackObject(engine, (int)Vars[0], Vars[1] > 0.0f, Vars[2] > 0.0f);
                            break;
                        case InstructionID.Player:
                            blocking = script.CameraTrackPlayer(engine, Vars[0] > 0.0f, Vars[1] > 0.0f);
                            break;
                        case InstructionID.FocusArea:
                            engine.World.Camera.SetUseFocusAreas(Vars[0] > 0.0f);
                            break;
                        case InstructionID.Offset:
                            engine.World.SetCameraOffset(Vars[0], Vars[1]);
                            break;
                        case InstructionID.SecondaryNPC:
                            // Unlike the other tracking calls, the result is not used, so this
                            // operation never blocks.
                            script.CameraTrackSecondNPC(engine, (int)Vars[0], Vars[1] > 0.0f, Vars[2] > 0.0f);
                            break;
                        default:
                            break;
                    }
                    break;

                case InstructionType.Game:
                    switch (Instruction)
                    {
                        case InstructionID.Character:
                            // Vars[0] is the character number added to the engine's unlock
                            // collection.
                            engine.CharacterUnlocks.Add((int)Vars[0]);
                            break;
                        default:
                            break;
                    }
                    break;

                case InstructionType.Boss:
                    switch (Instruction)
                    {
                        case InstructionID.State:
                            engine.ObjectManager.SetFinalBossState(engine, (int)Vars[0]);
                            break;
                        default:
                            break;
                    }
                    break;

                case InstructionType.World:
                    switch (Instruction)
                    {
                        case InstructionID.TempAreaLock:
                            engine.World.SetTempLockArea(Vars[0], Vars[1], Vars[2], Vars[3]);
                            break;
                        case InstructionID.ClearTempAreaLock:
                            engine.World.ClearTempLockArea();
                            break;
                        case InstructionID.Sound:
                            engine.World.Audio.PlaySound((RoseSoundCategory)(int)Vars[0], (int)Vars[1]);
                            break;
                        case InstructionID.Rumble:
                            // The rumble is skipped when the player has no pad.
                            if (engine.Player.Pad != null)
                            {
                                // Vars[0] is passed as the first argument, and Vars[1] is cast to
                                // the pad's vibration speed.
                                engine.Player.Pad.SetVibration((int)Vars[0], (Calranix.Pad.CalranixPad.VibrationSpeed)(int)Vars[1]);
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case InstructionType.Event:
                    switch (Instruction)
                    {
                        case InstructionID.Fade:
                            // Events are queued on the engine with two ints; operations that take
                            // one argument pass 0 as the second.
                            engine.AddEvent(RoseEventId.Fade, (int)Vars[0], (int)Vars[1]);
                            break;
                        case InstructionID.Ambient:
                            engine.AddEvent(RoseEventId.Ambient, (int)Vars[0], 0);
                            break;
                        case InstructionID.Music:
                            engine.AddEvent(RoseEventId.Music, (int)Vars[0], 0);
                            break;
                        case InstructionID.SkipScene:
                            engine.AddEvent(RoseEventId.SkipScene, (int)Vars[0], (int)Vars[1]);
                            break;
                        case InstructionID.RejectPause:
                            engine.AddEvent(RoseEventId.RejectPause, (int)Vars[0], 0);
                            break;
                        default:
                            break;
                    }
                    break;
                case InstructionType.Liquid:
                    // The liquid is looked up by the first three arguments for every Liquid
                    // operation, so Change reads its values from Vars[3] and Vars[4].
                    tempLiquid = engine.GetLiquid((int)Vars[0], (int)Vars[1], (int)Vars[2]);
                    // Unlike a missing object or NPC, a missing liquid does not fail the
                    // instruction; it completes with nothing done.
                    if (tempLiquid != null)
                    {
                        switch (Instruction)
                        {
                            case InstructionID.Change:
                                tempLiquid.ChangeLevel(Vars[3], Vars[4]);
                                break;
                            case InstructionID.Start:
                                tempLiquid.Start();
                                break;
                            case InstructionID.Stop:
                                tempLiquid.Stop();
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                // Unknown categories, and unknown operations within a category, fall through with
                // success true and blocking false, so they report Complete.
                default:
                    break;
            }

            // Failure wins over blocking: an action that fails reports Failed even if it also set
            // blocking.
            if (success)
            {
                if (blocking)
                {
                    response = InstructionResponse.Blocking;
                }
                else
                {
                    response = InstructionResponse.Complete;
                }
            }
            else
            {
                response = InstructionResponse.Failed;
            }

            return response;
        }
        #endregion

        #region Wait
        /// <summary>
        /// Counts down a delay in thousandths of a second on the script's Timer. A Timer at or
        /// below zero means no wait is in progress, so the first call loads it from Vars[0] seconds
        /// without subtracting time; later calls subtract the elapsed time. E.g. Vars[0] = 0.05
        /// gives 50, and with time 16 the calls leave 50, 34, 18, 2, -14, blocking on the first
        /// four and releasing on the fifth. Ending at or below zero leaves the Timer ready for the
        /// next Wait. A delay of 0 seconds never blocks.
        /// </summary>
        bool Wait(int time, RoseScript script)
        {
            bool blocking = false;
            if (script.Timer <= 0)
            {
                script.Timer = (int)(Vars[0] * 1000.0f);
            }
            else
            {
                script.Timer -= time;
            }
            if (script.Timer > 0)
            {
                blocking = true;
            }
            return blocking;
        }
        #endregion

        #region Load
        /// <summary>
        /// Stream layout is a byte for the category, a byte for the operation, a byte count, then
        /// that many floats. The constructor pads short argument lists to six.
        /// </summary>
        internal static RoseScriptInstruction Load(BMaxStream stream)
        {
            InstructionType type = (InstructionType)stream.ReadByte();
            InstructionID instruction = (InstructionID)stream.ReadByte();
            // The count comes from one byte, so there are at most 255 arguments. A count of 0
            // gives an empty array, which the constructor pads to six zeros.
            int varNum = stream.ReadByte();
            float[] vars = new float[varNum];
            for (int i = 0; i < varNum; i++)
            {
                vars[i] = stream.ReadFloat();
            }
            return new RoseScriptInstruction(type, instruction, vars);
        }
        #endregion
    }
}
