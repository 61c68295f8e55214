/*
 * Carries no data and reports the WindowClose type in the Application category only.
 */
namespace Akytos.Events
{
    public class WindowCloseEvent : Event
    {
        public override EventType EventType => Events.EventType.WindowClose;
        public override int CategoryFlags => (int) EventCategory.Application;

        public override string ToString()
        {
            return "WindowCloseEvent";
        }
    }
}
