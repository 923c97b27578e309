// Stand-in for Telerik's phone controls: the frame with its page transitions, the busy
// indicator and the transition control. No animation runs; new content is in place at once.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Telerik.Windows.Controls
{
    public class RadAnimation
    {
        public Duration Duration { get; set; }
    }

    public class RadTransition
    {
        public RadAnimation ForwardInAnimation { get; set; } = new RadAnimation();
        public RadAnimation ForwardOutAnimation { get; set; } = new RadAnimation();
        public RadAnimation BackwardInAnimation { get; set; } = new RadAnimation();
        public RadAnimation BackwardOutAnimation { get; set; } = new RadAnimation();
    }

    public class RadPhoneApplicationFrame : PhoneApplicationFrame
    {
        public RadTransition Transition { get; set; } = new RadTransition();
    }

    public class RadBusyIndicator : ContentControl
    {
        public bool IsRunning { get; set; }
    }

    public class RadTransitionControl : ContentControl
    {
        private object content;
        public RadTransition Transition { get; set; } = new RadTransition();
        public event EventHandler<EventArgs> NewContentTransitionEnded;

        public override object Content
        {
            get
            {
                return content;
            }
            set
            {
                content = value;
                // Raised at once inside the setter, before the caller's next line runs; Telerik's
                // control raises it only after the new content's transition animation has
                // finished.
                NewContentTransitionEnded?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
