/*
 * Base for events: subclasses supply a type and category bit flags, and IsInCategory tests whether
 * a category's bits overlap those flags.
 */
namespace Akytos.Events
{
    public abstract class Event
    {
        public abstract EventType EventType { get; }
        public abstract int CategoryFlags { get; }

        public bool Handled { get; set; }
        public string Name => this.EventType.ToString();

        public bool IsInCategory(EventCategory category)
        {
            return (this.CategoryFlags & (int) category) != 0;
        }
    }
}
