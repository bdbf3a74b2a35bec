using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Calranix;
using Calranix.Audio;
using Calranix.Action;

namespace Rasternauts
{
  /// <summary>
  /// An instance of the game audio manager. This is responsible for maintaining and playing
  /// all the game audio objects. Each object corresponds to one of the music or sound effects
  /// in the game.
  /// </summary>
  public partial class GameAudio : GameComponent
  {
    /// <summary>
    /// Set or get the engine audio.
    /// </summary>
    public AudioWorld EngineAudio { get { return _EngineAudio; } }

    /// <summary>
    /// Play the music track corresponding to the id passed in.
    /// </summary>
    /// <param name="id">The id of the music track in an integer.</param>
    public void PlayMusicId(int id)
    {
      // Negative ids are ignored; the upper check allows an id equal to the track count.
      if (id >= 0 && id <= _MusicTracks.Length)
      {
        PlayMusic((MusicTrack)id);
      }
    }

    /// <summary>
    /// Pause or resume the music play.
    /// </summary>
    /// <param name="pause">true if the music should pause.</param>
    public void PauseMusic(bool pause)
    {
      // Does nothing while no music cue is set.
      if (_CurrentMusicCue != null)
      {
        if (pause)
        {
          _CurrentMusicCue.Pause();
        }
        else
        {
          _CurrentMusicCue.Resume();
        }
      }
    }

    /// <summary>
    /// Play the ambient track corresponding to the track value passed in.
    /// </summary>
    /// <param name="track">The ambient track.</param>
    public void PlayAmbient(AmbientTrack track)
    {
      // Asking for the track that is already playing does nothing, so it does not restart.
      if (_CurrentAmbient == null || _CurrentAmbient.Track != track)
      {
        //need to play a new one
        if (_CurrentAmbient != null)
        {
          // The old track is stopped before a new one is picked.
          _CurrentAmbient.Stop();
        }
        if (track == AmbientTrack.None)
        {
          _CurrentAmbient = null;
        }
        else
        {
          // Track values start at 1 because None is 0, so the array index is the value minus one;
          // for example, track 1 is element 0.
          _CurrentAmbient = _AmbientTracks[(int)track - 1];
          _CurrentAmbient.Play(_AmbientVolume);
        }
      }
    }

    /// <summary>
    /// Play the ambient track corresponding to the integer value passed in.
    /// </summary>
    /// <param name="id">The id of the ambient track.</param>
    public void PlayAmbientId(int id)
    {
      // Negative ids are ignored; an id of 0 stops ambient sound through None.
      if (id >= 0 && id <= _AmbientTracks.Length)
      {
        PlayAmbient((AmbientTrack)id);
      }
    }

    /// <summary>
    /// Stop the ambient track from playing.
    /// </summary>
    public void StopAmbient()
    {
      if (_CurrentAmbient != null)
      {
        _CurrentAmbient.Stop();
      }
      // Cleared even when nothing was playing, so the next play always starts a new track.
      _CurrentAmbient = null;
    }

    /// <summary>
    /// Pause or resume the current ambient volume.
    /// </summary>
    /// <param name="pause">true if the ambient track should pause.</param>
    public void PauseAmbient(bool pause)
    {
      if (_CurrentAmbient != null)
      {
        _CurrentAmbient.Pause(pause);
      }
    }

    /// <summary>
    /// Set the ambient volume, and carry it through to the current ambient track.
    /// </summary>
    /// <param name="volume">The volume 0 to 1.</param>
    private void SetAmbientVolume(float volume)
    {
      // Stored so a track started later plays at this volume.
      _AmbientVolume = volume;
      if (_CurrentAmbient != null)
      {
        _CurrentAmbient.SetVolume(volume);
      }
    }
  }
}
