/*
 * Carries one GUI event (type, source gadget, an int of data and an x/y pair) in instances
 * recycled through one static pool shared by all events: Get takes an instance and fills it
 * through Setup, and Return hands it back to that pool.
 */
namespace Calranix.GUI
{
    using Calranix.Pool;

    /// <summary>
    /// An event used for communication within the CalranixGUI
    /// </summary>
    public class GuiEvent : IPoolable
    {
        private static Pool<GuiEvent> _Pool = new Pool<GuiEvent>(5, false);
        
        public EventType EventType;
        public Gadget Source;
        public int Data;
        public int X;
        public int Y;

        public string SourceName
        {
            get
            {
                // Gives an empty string rather than null when there is no source gadget.
                string sourceName = "";

                if (Source != null)
                    sourceName = Source.Name;

                return sourceName;
            }
        }

        public bool InPool { get; set; }

        public bool BelongsToPool { get; set; }

        public GuiEvent()
        {

        }

        private void Setup(EventType eventType, Gadget source, int data, int x, int y)
        {
            EventType = eventType;
            Source = source;
            Data = data;
            X = x;
            Y = y;
        }

        public static GuiEvent Get(EventType eventType, Gadget source, int data, int x, int y)
        {
            GuiEvent ev = _Pool.Get();
            // When the pool yields null, Setup is skipped and the caller receives null.
            if (ev != null)
            {
                ev.Setup(eventType, source, data, x, y);
            }

            return ev;
        }

        public void Return()
        {
            _Pool.Return(this);
        }
    }
}
