/*
 * Game component that owns all audio: music cues from XACT banks, looping ambient tracks, menu
 * sound effects, and two AudioWorld mixers for engine and menu sounds. The constructor creates the
 * mixers. LoadContent must run next to open the XACT engine and banks, fill the track tables and
 * apply the saved volumes; Update depends on that. At most one music cue and one ambient track are
 * current at a time, and starting a different one stops the previous one. Enum values map to table
 * slots by subtracting one, because None is zero.
 */
using Calranix.Audio;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace Rasternauts
{
    public class GameAudio : GameComponent
    {
        #region Declaration Section
        /// <summary>
        /// Each mixer is built with one category, which is why SetVolume addresses category 0.
        /// </summary>
        private const int EngineAudioCategories = 1;
        private const int MenuAudioCategories = 1;

        public AudioWorld EngineAudio { get { return _EngineAudio; } }

        #region Internals
        private AudioWorld _EngineAudio;
        private AudioWorld _MenuAudio;

        #region XACT Audio
        private AudioEngine _XACTEngine;
        private WaveBank _XACTWaveBank;
        private SoundBank _XACTSoundBank;
        private AudioCategory _XACTMusicCategory;
        private string[] _MusicTracks;

        private MusicTrack _CurrentMusic;
        private Cue _CurrentMusicCue;
        #endregion

        #region Ambient Audio
        private Ambient[] _AmbientTracks;
        private Ambient _CurrentAmbient;
        private float _AmbientVolume = 0.5f;
        #endregion

        #region Sound Effects
        private Calranix.Audio.AudioEffect[] _MenuSFX;
        #endregion

        private ContentManager _Content;
        #endregion
        #endregion

        public GameAudio(Game game, int order)
            : base (game)
        {
            // Sets where this component runs in the game's update order.
            UpdateOrder = order;
            _EngineAudio = new AudioWorld(EngineAudioCategories);
            _MenuAudio = new AudioWorld(MenuAudioCategories);
        }

        public void LoadContent()
        {
            // Asset names passed to Load below are relative to the "Content" root.
            _Content = new ContentManager(Game.Services, "Content");

            // The XACT files are opened by path relative to the working directory, not through the
            // ContentManager. The engine is updated once after the category lookup.
            _XACTEngine = new AudioEngine(@"Content/Audio/Music/Music.xgs");
            _XACTWaveBank = new WaveBank(_XACTEngine, @"Content/Audio/Music/Wave Bank.xwb");
            _XACTSoundBank = new SoundBank(_XACTEngine, @"Content/Audio/Music/Sound Bank.xsb");
            _XACTMusicCategory = _XACTEngine.GetCategory("Music");
            _XACTEngine.Update();

            // The table length is the last enum value, Ending (10), and each track sits at value
            // minus one. For example, Title (1) uses slot 0 and Ending uses slot 9.
            _MusicTracks = new string[(int)MusicTrack.Ending];
            _MusicTracks[(int)MusicTrack.Title-1] = "Forge Ahead";
            _MusicTracks[(int)MusicTrack.Intro-1] = "Gearing Up";
            _MusicTracks[(int)MusicTrack.Forest-1] = "Pulse";
            _MusicTracks[(int)MusicTrack.Caves-1] = "Endal";
            _MusicTracks[(int)MusicTrack.Storage-1] = "Infiltration";
            _MusicTracks[(int)MusicTrack.Base-1] = "Drops of Dew";
            _MusicTracks[(int)MusicTrack.Finale-1] = "Flesh and Steel";
            _MusicTracks[(int)MusicTrack.Boss-1] = "Breakdown";
            _MusicTracks[(int)MusicTrack.FinalBoss-1] = "Zenith Rising";
            _MusicTracks[(int)MusicTrack.Ending-1] = "Navi";

            // Same scheme as the music table: 8 slots sized by Bombing, the last AmbientTrack
            // value.
            _AmbientTracks = new Ambient[(int)AmbientTrack.Bombing];
            _AmbientTracks[(int)AmbientTrack.Base-1] = new Ambient(
                AmbientTrack.Base,
                _Content.Load<SoundEffect>("Audio/Ambient/Base"),
                loopTime: 14300
                );
            _AmbientTracks[(int)AmbientTrack.Rainfall - 1] = new Ambient(
                AmbientTrack.Rainfall,
                _Content.Load<SoundEffect>("Audio/Ambient/Rainfall"),
                loopTime: 14500
                );
            _AmbientTracks[(int)AmbientTrack.Cave - 1] = new Ambient(
                AmbientTrack.Cave,
                _Content.Load<SoundEffect>("Audio/Ambient/Cave"),
                loopTime: 8200
                );
            _AmbientTracks[(int)AmbientTrack.StorageCube - 1] = new Ambient(
                AmbientTrack.StorageCube,
                _Content.Load<SoundEffect>("Audio/Ambient/Storage Cube"),
                loopTime: 9900
                );
            _AmbientTracks[(int)AmbientTrack.Space - 1] = new Ambient(
                AmbientTrack.Space,
                _Content.Load<SoundEffect>("Audio/Ambient/Space"),
                23400,
                5000
                );
            _AmbientTracks[(int)AmbientTrack.ForestWind - 1] = new Ambient(
                AmbientTrack.ForestWind,
                _Content.Load<SoundEffect>("Audio/Ambient/Forest Wind"),
                loopTime: 16900
                );
            _AmbientTracks[(int)AmbientTrack.MountainWind - 1] = new Ambient(
                AmbientTrack.MountainWind,
                _Content.Load<SoundEffect>("Audio/Ambient/Mountain Wind"),
                loopTime: 19900
                );
            _AmbientTracks[(int)AmbientTrack.Bombing - 1] = new Ambient(
                AmbientTrack.Bombing,
                _Content.Load<SoundEffect>("Audio/Ambient/Bombing"),
                4700, 2000
                );


            // MenuEffect starts at zero, so the array is sized last value plus one and indexed
            // directly.
            _MenuSFX = new Calranix.Audio.AudioEffect[(int)MenuEffect.Select + 1];
            _MenuSFX[(int)MenuEffect.Select] =
                Calranix.Audio.AudioEffect.Load(_Content, "Audio/Sound Effects/Menu/Menu", 1, 0.2f);

            // Settings are stored on a 0 to 10 scale. Dividing by 10 gives 0 to 1, and SetVolume
            // clamps the result, so 7 gives 0.7 and 15 gives 1.
            float musicVolume = GameIni.Settings.ReadFloat("audio.music") / 10;
            float sfxVolume = GameIni.Settings.ReadFloat("audio.sfx") / 10;
            SetVolume(VolumeType.Music, musicVolume);
            SetVolume(VolumeType.SFX, sfxVolume);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Milliseconds is only the sub-second part of the elapsed TimeSpan, so a frame longer
            // than a second passes just the remainder.
            _MenuAudio.Update(gameTime.ElapsedGameTime.Milliseconds);

            if (_CurrentAmbient != null)
                _CurrentAmbient.Update(gameTime.ElapsedGameTime.Milliseconds);

            // The XACT engine needs a per-frame update to keep its cues running.
            _XACTEngine.Update();

            // When the player's own media takes over, the cue stops at once and the current track
            // is cleared. A later PlayMusic call for the same track then restarts it instead of
            // being skipped.
            if (!MediaPlayer.GameHasControl && _CurrentMusic != MusicTrack.None)
            {
                _CurrentMusicCue.Stop(AudioStopOptions.Immediate);
                _CurrentMusic = MusicTrack.None;
            }
        }

        #region Music Control
        public void PlayMusic(MusicTrack track)
        {
            // A repeated request for the current track is ignored, so calling this every frame
            // does not restart the music. Nothing happens while the game lacks media control.
            if (_CurrentMusic != track && MediaPlayer.GameHasControl)
            {
                if (_CurrentMusic != MusicTrack.None)
                {
                    // AsAuthored lets the cue end the way its bank defines, unlike the immediate
                    // stops used elsewhere.
                    _CurrentMusicCue.Stop(AudioStopOptions.AsAuthored);
                }

                // The track is recorded before the None check, so None becomes the current state
                // and the next real track is not treated as a repeat.
                _CurrentMusic = track;
                if (track == MusicTrack.None || !CheckTrialMusic(track))
                {
                    _CurrentMusicCue = null;
                    return;
                }

                int trackId = (int)track - 1;
                // Values outside the table leave no cue playing.
                if (trackId >= 0 && trackId < _MusicTracks.Length)
                {
                    _CurrentMusicCue = _XACTSoundBank.GetCue(_MusicTracks[trackId]);
                    _CurrentMusicCue.Play();
                }
            }
        }

        /// <summary>
        /// Accepts 0 through the table length inclusive: 0 is None, which stops the music, and the
        /// length equals Ending.
        /// </summary>
        public void PlayMusicId(int id)
        {
            if (id >= 0 && id <= _MusicTracks.Length)
                PlayMusic((MusicTrack)id);
        }

        public void StopMusic()
        {
            // Stops at once and clears both the cue and the track, so any next PlayMusic call
            // starts fresh.
            if (_CurrentMusicCue != null)
                _CurrentMusicCue.Stop(AudioStopOptions.Immediate);

            _CurrentMusicCue = null;
            _CurrentMusic = MusicTrack.None;
        }

        public void PauseMusic(bool pause)
        {
            if (_CurrentMusicCue != null)
            {
                if (pause)
                    _CurrentMusicCue.Pause();
                else
                    _CurrentMusicCue.Resume();
            }
        }

        public void SetMusicVolume(float volume)
        {
            // The same level goes to both the XACT music category and MediaPlayer.
            _XACTMusicCategory.SetVolume(volume);
            MediaPlayer.Volume = volume;
        }

        private bool CheckTrialMusic(MusicTrack track)
        {
            bool allow = true;
            return allow;
        }
        #endregion

        #region Ambient Sounds
        public void PlayAmbient(AmbientTrack track)
        {
            // Tracks are compared by their Track value. Passing None stops the current ambient and
            // leaves nothing playing.
            if (_CurrentAmbient == null || _CurrentAmbient.Track != track)
            {
                if (_CurrentAmbient != null)
                    _CurrentAmbient.Stop();

                if (track == AmbientTrack.None || !CheckTrialAmbient(track))
                {
                    _CurrentAmbient = null;
                    return;
                }

                // Ambient objects are reused from the table, so replaying a track restarts the
                // same instance at the stored volume.
                _CurrentAmbient = _AmbientTracks[(int)track - 1];
                _CurrentAmbient.Play(_AmbientVolume);
            }
        }

        public void PlayAmbientId(int id)
        {
            // The inclusive upper bound equals Bombing, the last track, and 0 maps to None.
            if (id >= 0 && id <= _AmbientTracks.Length)
                PlayAmbient((AmbientTrack)id);
        }

        public void StopAmbient()
        {
            if (_CurrentAmbient != null)
                _CurrentAmbient.Stop();

            _CurrentAmbient = null;
        }

        public void PauseAmbient(bool pause)
        {
            if (_CurrentAmbient != null)
            {
                _CurrentAmbient.Pause(pause);
            }
        }

        private void SetAmbientVolume(float volume)
        {
            // The value is stored so that the next PlayAmbient starts at this level, and it also
            // applies straight away to the current track.
            _AmbientVolume = volume;
            if (_CurrentAmbient != null)
            {
                _CurrentAmbient.SetVolume(volume);
            }
        }

        private bool CheckTrialAmbient(AmbientTrack track)
        {
            bool allow = true;
            return allow;
        }

        #endregion

        #region Sound Effects
        public void PlaySoundEffect(MenuEffect effect)
        {
            // The effect's enum value indexes the table directly.
            _MenuAudio.AddSound(_MenuSFX[(int)effect], 0, 1.0f, Vector2.Zero, Calranix.Audio.VolumeType.Loud);
        }
        #endregion

        #region Volume Control
        public void SetVolume(VolumeType type, float volume)
        {
            // Clamps to the range 0 to 1 before routing. The SFX level drives both mixers and the
            // ambient track; the Music level drives only music.
            if (volume < 0.0f) volume = 0.0f;
            else if (volume > 1f) volume = 1f;
            switch (type)
            {
                case VolumeType.SFX:
                    _EngineAudio.SetVolume(0, volume);
                    _MenuAudio.SetVolume(0, volume);
                    SetAmbientVolume(volume);
                    break;
                case VolumeType.Music:
                    SetMusicVolume(volume);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// The order fixes each table slot, and the table size comes from Bombing. A value added
        /// after Bombing also needs the size expression in LoadContent changed.
        /// </summary>
        public enum AmbientTrack
        {
            None,
            Base,
            Rainfall,
            ForestWind,
            MountainWind,
            Cave,
            StorageCube,
            Space,
            Bombing
        }

        public enum MenuEffect
        {
            Select
        }

        /// <summary>
        /// Ending sets the music table size, so the same ordering rule as AmbientTrack applies.
        /// </summary>
        public enum MusicTrack
        {
            None,
            Title,
            Intro,
            Forest,
            Caves,
            Storage,
            Base,
            Finale,
            Boss,
            FinalBoss,
            Ending
        }

        public enum VolumeType
        {
            SFX,
            Music
        }
    }
}
