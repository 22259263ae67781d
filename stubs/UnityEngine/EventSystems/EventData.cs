// Stand-in for the UnityEngine.EventSystems event data: what a handler is told about the event.
namespace UnityEngine.EventSystems
{
    public enum MoveDirection
    {
        Left,
        Up,
        Right,
        Down,
        None
    }

    public abstract class AbstractEventData { }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    // The headless pointer: a left button over the object that the host points at.
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }

        public MoveDirection moveDir { get; set; }
    }
}
