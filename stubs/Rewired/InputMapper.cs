// Stand-in for the input library's binding listener: it waits for a device element to be pressed; nothing in the game starts it for a binding (the options screen polls the keyboard itself), so it only starts and stops.
using System;

namespace Rewired
{
    public class InputMapper
    {
        public readonly Options options = new Options();

        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<StoppedEventData> StoppedEvent;

        private Context context;

        public bool isRunning => context != null;

        /// <summary>Starts listening for an element to bind to the context's action.</summary>
        public bool Start(Context mappingContext)
        {
            if (mappingContext == null || mappingContext.controllerMap == null)
                return false;
            Stop();
            context = mappingContext;
            return true;
        }

        public void Stop()
        {
            if (context == null)
                return;
            context = null;
            StoppedEvent?.Invoke(new StoppedEventData(this));
        }

        public void RemoveAllEventListeners()
        {
            InputMappedEvent = null;
            StoppedEvent = null;
        }

        public class Options
        {
            /// <summary>Seconds without input before listening gives up.</summary>
            public float timeout = 5f;
            public bool ignoreMouseXAxis;
            public bool ignoreMouseYAxis;
        }

        public class Context
        {
            public int actionId;
            public ControllerMap controllerMap;
            public AxisRange actionRange;
            public ActionElementMap actionElementMapToReplace;
        }

        public class InputMappedEventData
        {
            public readonly InputMapper inputMapper;
            public readonly ActionElementMap actionElementMap;

            public InputMappedEventData(InputMapper inputMapper, ActionElementMap actionElementMap)
            {
                this.inputMapper = inputMapper;
                this.actionElementMap = actionElementMap;
            }
        }

        public class StoppedEventData
        {
            public readonly InputMapper inputMapper;

            public StoppedEventData(InputMapper inputMapper)
            {
                this.inputMapper = inputMapper;
            }
        }
    }
}
