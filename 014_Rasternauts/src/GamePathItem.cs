/*
 * Models the game path as a tree of items, such as hubs containing levels, each with a lock or
 * completion state, per-character scores and flags copied from content data. A progress list holds
 * one section index per depth. GetLevel walks that list down the tree to find the current item,
 * appending 0 where a sub-level is required. CompleteLevel walks it the same way, marks finished
 * items Complete, advances the parent's index and unlocks the next sibling. GamePathHub reads its
 * sections from its own folder and uses a level's exit code either to finish or to choose which
 * section to enter. Save and Load copy state and scores to and from per-ID save records across the
 * whole subtree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Calranix.GUI;
using Calranix.Audio;

using Microsoft.Xna.Framework.Content;

namespace Rasternauts
{
    /// <summary>
    /// Base node of the path tree. The constructor copies content data into fields and flags, and
    /// subclasses supply _Sections.
    /// </summary>
    public abstract class GamePathItem
    {
        private const string LevelExtension = ".lvl";
        private const string DialogueExtension = ".dat";

        public readonly string Name;
        public readonly string Filename;

        public readonly string ID;
        public string Description;
        public readonly GamePathFlags Flags;
        public readonly bool Scoring;

        /// <summary>
        /// Child items in play order, or null for an item with no sections. The progress list
        /// stores positions in this list.
        /// </summary>
        protected List<GamePathItem> _Sections;
        public List<GamePathItem> Sections { get { return _Sections; } }
        /// <summary>
        /// When true, GetLevel appends index 0 on reaching this item with no deeper progress, so
        /// the item descends into its first section instead of returning itself.
        /// </summary>
        protected readonly bool _RequiresSubLevel;

        public bool ReturnToHub { get { return ( Flags & GamePathFlags.ReturnToHub ) != 0; } }
        public bool SkipLevel { get { return ( Flags & GamePathFlags.SkipLevel ) != 0; } }
        /// <summary>
        /// This flag is inverted: the title is shown unless NoTitle was set.
        /// </summary>
        public bool DisplayTitle { get { return ( ( Flags & GamePathFlags.NoTitle ) == 0 ); } }
        public bool NoTrial { get { return ( Flags & GamePathFlags.NoTrial ) != 0; } }
        public bool UpdateNauts { get { return ( Flags & GamePathFlags.UpdateNauts ) != 0; } }

        public readonly Engine.CharacterColorGroup ColorGroup;
        public GamePathState State;
        public PathItemScore[] CharacterScores;

        public GameAudio.MusicTrack MusicTrack;
        public GameAudio.AmbientTrack AmbientTrack;

        private GameLevel _GameLevel;
        public GameLevel GameLevel { get { return _GameLevel; } }

        public GamePathItem( string path, ContentDataTypes.PathData data, int characters, bool requiresSubLevel, bool playable )
        {
            Name = data.Name;

            // The path is a prefix joined without a separator. A hub passes its folder with a
            // trailing slash, so a path of "Levels/" and a data.Path of "Hub1" give the hub the
            // Filename "Levels/Hub1/Hub1".
            Filename = path + data.Path;

            ID = data.Id;
            Scoring = data.Score;
            _RequiresSubLevel = requiresSubLevel;
            Flags = GamePathFlags.None;

            if ( data.ReturnToHub )
            {
                Flags |= GamePathFlags.ReturnToHub;
            }

            if ( data.UpdateNauts )
            {
                Flags |= GamePathFlags.UpdateNauts;
            }

            if ( data.SkipLevel )
            {
                Flags |= GamePathFlags.SkipLevel;
            }

            if ( data.NoTitle )
            {
                Flags |= GamePathFlags.NoTitle;
            }

            if ( data.NoTrial )
            {
                Flags |= GamePathFlags.NoTrial;
            }

            if ( playable )
            {
                Flags |= GamePathFlags.Playable;
            }

            Description = data.Description;
            // The content data stores track choices as integers, which are cast straight to the
            // audio enums.
            MusicTrack = (GameAudio.MusicTrack) data.Music;
            AmbientTrack = (GameAudio.AmbientTrack) data.Ambient;

            // One score slot per character is allocated before Reset fills them. During a base
            // constructor _Sections is still null, since GamePathHub assigns it afterwards, so
            // this Reset does not recurse.
            CharacterScores = new PathItemScore[characters];

            Reset();
        }

        public bool IsPlayable( bool debug )
        {
            return ( ( Flags & GamePathFlags.Playable ) != 0 );
        }

        public void Reset()
        {
            // This is a full reset: every item in the subtree goes back to Locked with fresh,
            // empty scores.
            State = GamePathState.Locked;
            for ( int i = 0; i < CharacterScores.Length; ++i )
            {
                CharacterScores[i] = new PathItemScore();
            }
            if ( _Sections != null )
            {
                foreach ( GamePathItem item in _Sections )
                {
                    item.Reset();
                }
            }
        }

        public void ResetProgress()
        {
            // Only Complete items drop back to Unlocked. Locked items and recorded scores are left
            // untouched, so best times survive a progress reset.
            if ( State == GamePathState.Complete )
            {
                State = GamePathState.Unlocked;
            }
            if ( _Sections != null )
            {
                foreach ( GamePathItem item in _Sections )
                {
                    item.ResetProgress();
                }
            }
        }

        public virtual void Unlock()
        {
            // This only raises the state: an item whose state is already Unlocked, or ordered
            // after it in the enum, keeps its state.
            if ( State < GamePathState.Unlocked )
                State = GamePathState.Unlocked;
        }

        public virtual bool CompleteLevel( List<int> progress, int depth, int exitCode )
        {
            bool completeLevel = false;
            // A node with no deeper progress entry, or with no sections, counts as completed
            // whatever the exit code.
            if ( depth < progress.Count && _Sections != null )
            {
                // An index already past the last section changes nothing and returns false.
                if ( progress[depth] < _Sections.Count )
                {
                    int index = depth + 1;
                    if ( _Sections[progress[depth]].CompleteLevel( progress, index, exitCode ) )
                    {
                        // Example: progress [1,0] at depth 0 with a leaf at section 1. The leaf
                        // reports complete, [1,0] is cut to [1], the index becomes 2, and then
                        // either section 2 is unlocked or, if there are only two sections, this
                        // item completes.
                        if ( index < progress.Count )
                        {
                            progress.RemoveRange( index, progress.Count - index );
                        }
                        progress[depth]++;
                        if ( depth < progress.Count && progress[depth] >= _Sections.Count )
                        {
                            completeLevel = true;
                        }
                        else
                        {
                            _Sections[progress[depth]].Unlock();
                        }
                    }
                }
            }
            else
            {
                completeLevel = true;
            }
            // Only completion is recorded here; a false result leaves the state as it was.
            if ( completeLevel )
            {
                State = GamePathState.Complete;
            }
            return completeLevel;
        }

        public GamePathItem GetLevel( List<int> progress, int depth )
        {
            GamePathItem level = null;
            // depth equals Count once the walk passes the deepest recorded choice. Adding 0
            // changes the caller's list, so later calls reach the same first section.
            if ( ( depth == progress.Count ) && _RequiresSubLevel )
            {
                progress.Add( 0 );
            }

            if ( depth < progress.Count )
            {
                // A null result means the stored index is out of range, or this item has no
                // sections although progress goes deeper.
                if ( Sections != null && progress[depth] < Sections.Count )
                {
                    level = Sections[progress[depth]].GetLevel( progress, depth + 1 );
                }
            }
            else
            {
                level = this;
            }
            return level;
        }

        public bool SetScore( int character, int time, Engine.DifficultyLevel minDifficulty )
        {
            // Items that don't score reject every time without touching the slot. For scoring
            // items, PathItemScore.SetScore decides whether the time is kept.
            return Scoring && CharacterScores[character].SetScore( time, minDifficulty );
        }

        // Returns true if scoring is supported on this path, return the index for character with the fastest time and the time itself (may be null)
        public bool GetBestScore( out int character, out PathItemScore score )
        {
            bool ret = false;
            if ( Scoring )
            {
                ret = true;
                character = -1;
                score = null;
                // A higher MinDifficulty wins even with a slower time. At equal difficulty the
                // lower Time wins, for example 40 over 55, and an equal time keeps the earlier
                // character. With nothing recorded, the method still returns true with character
                // -1 and a null score.
                for ( int i = 0; i < CharacterScores.Length; ++i )
                {
                    if ( CharacterScores[i].ScoreRecorded )
                    {
                        bool current = false;
                        if ( score == null )
                        {
                            current = true;
                        }
                        else if ( CharacterScores[i].MinDifficulty > score.MinDifficulty )
                        {
                            current = true;
                        }
                        else if ( CharacterScores[i].MinDifficulty == score.MinDifficulty )
                        {
                            if ( CharacterScores[i].Time < score.Time )
                            {
                                current = true;
                            }
                        }
                        if ( current )
                        {
                            character = i;
                            score = CharacterScores[i];
                        }
                    }
                }
            }
            else
            {
                character = -1;
                score = null;
            }
            return ret;
        }

        public virtual void LoadAllLevelData( ContentManager content )
        {
            // The base loads nothing itself and only recurses; GamePathHub overrides this to load
            // its own level first.
            if ( _Sections != null )
            {
                foreach ( GamePathItem item in _Sections )
                {
                    item.LoadAllLevelData( content );
                }
            }
        }

        protected void LoadLevel( ContentManager content )
        {
            _GameLevel = GameLevel.Load( Filename, content );
        }

        public void Save()
        {
            // Writes this item's state and scores into the save record returned for its ID, then
            // does the same for every section.
            PathItemSaveData data = PathItemSaveData.GetSaveData( ID );
            data.State = State;
            data.CharacterScores = CharacterScores;

            if ( _Sections != null )
            {
                foreach ( GamePathItem item in _Sections )
                {
                    item.Save();
                }
            }
        }

        public void Load( bool merge )
        {
            PathItemSaveData data = PathItemSaveData.GetLoadData( ID );
            if ( data != null )
            {
                // When merging, the saved state is taken only if it is ordered after the current
                // one; otherwise it simply replaces the current state.
                if ( !merge || data.State > State )
                {
                    State = data.State;
                }
                // Saved slots beyond this item's character count are ignored, and slots missing
                // from the save keep their current scores. Merging goes through SetScore so its
                // acceptance rules apply, while replacing stores the saved slot object itself.
                for ( int i = 0; i < data.CharacterScores.Length; ++i )
                {
                    if ( i < CharacterScores.Length )
                    {
                        if ( merge )
                        {
                            CharacterScores[i].SetScore( data.CharacterScores[i].Time, data.CharacterScores[i].MinDifficulty );
                        }
                        else
                        {
                            CharacterScores[i] = data.CharacterScores[i];
                        }
                    }
                }
            }
            // Sections are loaded even when this item has no saved record.
            if ( _Sections != null )
            {
                foreach ( GamePathItem item in _Sections )
                {
                    item.Load( merge );
                }
            }
        }
    }

    /// <summary>
    /// A hub's folder is its own path plus a slash. It never requires a sub-level, is never flagged
    /// Playable and reads its sections from that folder through GamePath.LoadPath.
    /// </summary>
    public class GamePathHub : GamePathItem
    {
        public GamePathHub( string path, ContentDataTypes.PathData data, int characters )
            : base( path + data.Path + "/", data, characters, false, false )
        {
            _Sections = GamePath.LoadPath( path + data.Path + "/", characters );
        }

        public override void Unlock()
        {
            // Unlocking a hub unlocks every section at once, whereas the base item unlocks the
            // next section only on completion.
            base.Unlock();
            if ( _Sections != null )
            {
                foreach ( GamePathItem item in _Sections )
                {
                    item.Unlock();
                }
            }
        }

        /// <summary>
        /// A hub finishes only on exit code 0 while it is itself the current item. A non-zero code
        /// chooses section exitCode - 1 to enter, so code 3 appends index 2. When a section reports
        /// completion, progress is cut back to this depth so GetLevel returns the hub again, and
        /// false is returned so the parent does not advance.
        /// </summary>
        public override bool CompleteLevel( List<int> progress, int depth, int exitCode )
        {
            bool completeLevel = false;
            if ( depth < progress.Count && _Sections != null )
            {
                if ( progress[depth] < _Sections.Count )
                {
                    int index = depth + 1;
                    if ( _Sections[progress[depth]].CompleteLevel( progress, index, exitCode ) )
                    {
                        progress.RemoveRange( depth, progress.Count - depth );
                    }
                }
            }
            else
            {
                if ( exitCode == 0 )
                {
                    completeLevel = true;
                }
                else
                {
                    progress.Add( exitCode - 1 );
                }
            }
            if ( completeLevel )
            {
                State = GamePathState.Complete;
            }
            return completeLevel;
        }

        public void GetDoorInfo( out bool hubDoor, out bool[] hubLevels )
        {
            hubDoor = true;
            // hubDoor ends true only when every section is Complete, which also holds for a hub
            // with no sections. Each array entry mirrors one section's completion.
            hubLevels = new bool[_Sections.Count];
            for ( int i = 0; i < _Sections.Count; ++i )
            {
                if ( _Sections[i].State == GamePathState.Complete )
                {
                    hubLevels[i] = true;
                }
                else
                {
                    hubLevels[i] = false;
                    hubDoor = false;
                }
            }
        }

        public override void LoadAllLevelData( ContentManager content )
        {
            // Loads the hub's own level from Filename before loading its sections' data.
            LoadLevel( content );
            base.LoadAllLevelData( content );
        }
    }
}
