using Rasternauts.Engine;
using ContentDataTypes;

namespace Rasternauts
{
	public class GamePathWorld : GamePathItem
	{
		/// <summary>
		/// Constructor for a world in the game path
		/// </summary>
		/// <param name="path">The working path for this level</param>
		public GamePathWorld(string path, PathData data, int characters)
			: base(path, data, characters, true, false)
		{
			// A world's sections load from a subfolder named by its path data.
			_Sections = GamePath.LoadPath(path + data.Path + "/", characters);
		}

		/// <summary>
		/// Unlock the world, and all its components
		/// </summary>
		public override void Unlock()
		{
			base.Unlock();

			// Only the first section unlocks; later ones are left locked.
			if (_Sections.Count > 0)
			{
				_Sections[0].Unlock();
			}
		}
	}
}
