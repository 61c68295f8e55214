/*
 * Records a new window size as read-only width and height, typed WindowResize in the Application
 * category; ToString prints both, e.g. "WindowResizeEvent: 800, 600".
 */
namespace Akytos.Events
{
    public class WindowResizeEvent : Event
    {
        public WindowResizeEvent(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        public override EventType EventType => Events.EventType.WindowResize;
        public override int CategoryFlags => (int) EventCategory.Application;

        public override string ToString()
        {
            return $"WindowResizeEvent: {this.Width}, {this.Height}";
        }
    }
}
