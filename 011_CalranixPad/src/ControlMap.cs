/*
 * Abstract base for input mappings that report a scalar or 2D vector reading from a given pad.
 */
namespace Calranix.Pad
{
	using Microsoft.Xna.Framework;
	
	public abstract class ControlMap
	{
		public bool Enabled = true;
		
		internal abstract float Value (CalranixPad pad);
		internal abstract Vector2 Vector (CalranixPad pad);
		
		internal abstract CalranixPad.InputType InputType { get; }
	}
}
