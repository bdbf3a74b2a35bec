namespace Calranix.GUI
{
	/// <summary>
	/// What a hit test found under a point: the gadget, the item index and ID within it, and extra
	/// data such as the step of a value arrow. Two selections are equal when gadget, index and ID
	/// match; the data is left out, so moving onto an arrow of the same item keeps the focus.
	/// </summary>
	public struct GadgetSelection
	{
		public static readonly GadgetSelection None = new GadgetSelection(null, 0, 0, 0);

		public readonly Gadget	Gadget;
		public readonly int		Index;
		public readonly int		ID;
		public readonly int		Data;

		public bool IsGadget
		{
			get
			{
				return Gadget != null;
			}
		}

		public GadgetSelection(Gadget gadget, int index, int id, int data)
		{
			Gadget = gadget;
			Index = index;
			ID = id;
			Data = data;
		}

		public bool IsThisGadget(Gadget gadget)
		{
			return Gadget == gadget;
		}

		public static bool operator ==(GadgetSelection a, GadgetSelection b)
		{
			return a.Gadget == b.Gadget && a.Index == b.Index && a.ID == b.ID;
		}

		public static bool operator !=(GadgetSelection a, GadgetSelection b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is GadgetSelection && this == (GadgetSelection)obj;
		}

		public override int GetHashCode()
		{
			return System.HashCode.Combine(Gadget, Index, ID);
		}
	}
}
