namespace Rasternauts.Engine
{
    using System.Collections.Generic;
    using Calranix.Audio;
    using AllaLin;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;

    // The majority of the audio processing is handled by an external library named Calranix-Audio.
    // This class just simulates the microphone so that sounds are played in stereo.
    // It also loads the game sounds and lets the programmer play them.
    internal class RoseAudioManager
    {
        /// <summary>
        /// Passed as the microphone's range in SetAudioWorld; sounds emitted further than this from
        /// the focus position are out of range.
        /// </summary>
        private const float AudioRange = 20; // The Range at which sounds can be heard.
        internal const string AudioPath = "Audio/Sound Effects/"; // The Root Sound Effect Folder.

        /// <summary>
        /// Stays null until SetAudioWorld is called, and GetSoundEffect returns null until then, so
        /// PlaySound does nothing before a world is set.
        /// </summary>
        private AudioWorld _AudioWorld; // The World where all sounds are played by this manager. Just 1 for now.
        private bool _Mute; // Determines if the manager plays sounds or not.
        /// <summary>
        /// Static and shared by every manager; the array has one list per RoseSoundCategory value,
        /// so the category enum and the 6 in LoadContent must stay in step.
        /// </summary>
        private static List<AudioEffect>[] _SoundEffects; // All the sound effects, grouped by category.

        // Provides access to the AudioWorld owned by this manager.
        internal AudioWorld AudioWorld
        {
            get { return _AudioWorld; }
        }
        // Determines if sounds are played or not.
        public bool Mute
        {
            get { return _Mute; }
            set { _Mute = value; }
        }

        // Constructor.
        internal RoseAudioManager()
        {
        }

        // Loads content (sound effects) into the game.
        internal static void LoadContent(ContentManager content)
        {
            // First create the sound effect arrays, one for each RoseSoundCategory.
            _SoundEffects = new List<AudioEffect>[6];
            // Create each list.
            for (int index = 0; index < _SoundEffects.Length; index++)
                _SoundEffects[index] = new List<AudioEffect>();

            // Now load and store each sound effect in the arrays.
            // The loading functions require many parameters, including:
            // - The ContentManager to use to load the content.
            // - The path of the AudioEffect asset to use.
            // - The number of AudioSound files stored in the AudioEffect asset.
            // - The amount to randomize the volume by (each AudioSound play uses a random volume between the normal volume and this variation).
            // - The amount to randomize the pan by.
            // - The AudioCutOffType to apply.
            // - The cut off variable to use based on the AudioCutOffType.


            // Explosions.
            _SoundEffects[0].Add(AudioEffect.Load(content, AudioPath + "Explosions/Big Explosion", 2));
            // Index 0 is "Big Explosion" and 1 is this one; callers pass these list positions as
            // IDs, so inserting or reordering lines here shifts every ID after it in the category.
            _SoundEffects[0].Add(AudioEffect.Load(content, AudioPath + "Explosions/Medium Explosion", 2));
            _SoundEffects[0].Add(AudioEffect.Load(content, AudioPath + "Explosions/Boom", 5));
            _SoundEffects[0].Add(AudioEffect.Load(content, AudioPath + "Explosions/Massive Explosion", 1));

            // Impacts.
            _SoundEffects[1].Add(AudioEffect.Load(content, AudioPath + "Impacts/Landing", 1, 0.0f, 100));
            _SoundEffects[1].Add(AudioEffect.Load(content, AudioPath + "Impacts/Pounding", 1, 0.0f, 100));
            // The 1.0f here and the 0 in the next argument are the maximum variation; projectile
            // hits get the widest spread, which keeps 16 rapid repeats from sounding identical.
            _SoundEffects[1].Add(AudioEffect.Load(content, AudioPath + "Impacts/Projectile Hit", 16, 1.0f, 0));
            _SoundEffects[1].Add(AudioEffect.Load(content, AudioPath + "Impacts/Big Splash", 3, 0.0f, 100));
            _SoundEffects[1].Add(AudioEffect.Load(content, AudioPath + "Impacts/Lava Hiss", 4, 0.0f, 100));
            _SoundEffects[1].Add(AudioEffect.Load(content, AudioPath + "Impacts/Punch Whoosh", 1));
            _SoundEffects[1].Add(AudioEffect.Load(content, AudioPath + "Impacts/Bubble Pop", 3, 0.3f));

            // Interactions.
            _SoundEffects[2].Add(AudioEffect.Load(content, AudioPath + "Interactions/Switch", 2));
            _SoundEffects[2].Add(AudioEffect.Load(content, AudioPath + "Interactions/Teleport", 2, 0.3f, 100));

            // Pain (Player hurt sounds).
            _SoundEffects[3].Add(AudioEffect.Load(content, AudioPath + "Pain/Man", 2));
            _SoundEffects[3].Add(AudioEffect.Load(content, AudioPath + "Pain/Woman", 2));
            _SoundEffects[3].Add(AudioEffect.Load(content, AudioPath + "Pain/Boss", 1));
            _SoundEffects[3].Add(AudioEffect.Load(content, AudioPath + "Pain/Final Boss", 1, 0.1f));

            // Tokens (Token collected sounds).
            _SoundEffects[4].Add(AudioEffect.Load(content, AudioPath + "Tokens/Token 1", 3, 0.3f));
            _SoundEffects[4].Add(AudioEffect.Load(content, AudioPath + "Tokens/Token Hit 1", 8, 0.3f));
            _SoundEffects[4].Add(AudioEffect.Load(content, AudioPath + "Tokens/power up", 2, 0.3f));

            // Weapons (Weapon firing, projectiles and other weapon based sounds).
            _SoundEffects[5].Add(AudioEffect.Load(content, AudioPath + "Weapons/Pistol", 8));
            _SoundEffects[5].Add(AudioEffect.Load(content, AudioPath + "Weapons/Machine Gun", 8));
            _SoundEffects[5].Add(AudioEffect.Load(content, AudioPath + "Weapons/Spread", 8));
            // Flame is the only effect with an explicit cut-off type and value, passed in the
            // order the loader list above describes.
            _SoundEffects[5].Add(AudioEffect.Load(content, AudioPath + "Weapons/Flame", 2, 0.0f, 110, AudioCutOffType.Late, 232));
            _SoundEffects[5].Add(AudioEffect.Load(content, AudioPath + "Weapons/Fireball", 8));
        }

        // Sets the AudioWorld to use.
        public void SetAudioWorld(AudioWorld world)
        {
            // The microphone starts at Vector2.Zero and is only moved to the focus position on the
            // next Update.
            _AudioWorld = world;
            // Add a microphone to it too.
            _AudioWorld.Microphone = new AudioMicrophone(Vector2.Zero, AudioRange);
        }

        // Updates the audio system.
        internal void Update(int time, Vector2 focusPosition)
        {
            // If there's an associated AudioWorld then do some updating.
            if (_AudioWorld != null)
            {
                // Move the microphone (update the AudioWorld's listening point in other words).
                _AudioWorld.Microphone.Position = focusPosition;

                // Tell the AudioWorld to continue playing its sounds.
                _AudioWorld.Update(time);
            }
        }

        // Plays a sound effect from an emitting position.
        // Parameters:
        // - The category to use.
        // - The ID of the sound effect to play (unique within the category).
        // - The position to emit from.
        internal void PlaySound(RoseSoundCategory category, int id, Vector2 position)
        {
            // Only continue if the mute isn't on.
            if (!_Mute)
            {
                // Get the sound effect.
                AudioEffect effect = GetSoundEffect(category, id);
                // Check it's valid.
                if (effect != null)
                    _AudioWorld.AddSound(effect, 0, 1.0f, position, VolumeType.Standard);
            }
        }
        // Plays a sound effect for the engine.
        // Parameters:
        // - The category to use.
        // - The ID of the sound effect to play (unique within the category).
        internal void PlaySound(RoseSoundCategory category, int id)
        {
            // Get the sound effect.
            AudioEffect effect = GetSoundEffect(category, id);
            // This overload ignores Mute, so sounds played through it are still heard when the
            // manager is muted.
            if (effect != null)
                _AudioWorld.AddSound(effect, 0, 1.0f, Vector2.Zero, VolumeType.Loud);
        }

        // Gets a safe sound effect, given a category and ID.
        private AudioEffect GetSoundEffect(RoseSoundCategory category, int id)
        {
            // Stays null for an unknown category, a negative or too-large ID, or no AudioWorld, so
            // a bad request just plays nothing.
            AudioEffect effect = null;
            // Only continue if there's a valid AudioWorld.
            if (_AudioWorld != null)
            {
                // Convert the category to an index in the array.
                int categoryIndex = (int)category;
                // Make sure the index is valid and the array at this position has the ID given.
                if (categoryIndex >= 0 && categoryIndex < _SoundEffects.Length && id >= 0 && id < _SoundEffects[categoryIndex].Count)
                    effect = _SoundEffects[categoryIndex][id];
            }
            // This check also keeps the callers from dereferencing a null _AudioWorld, because
            // AddSound is only reached when an effect was found.
            return effect;
        }
    }
}
