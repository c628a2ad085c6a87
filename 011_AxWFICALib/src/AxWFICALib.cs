/*
 * Argument classes for events raised by an ActiveX control's two event interfaces, one class per
 * event, grouped under the _IICAClientEvents and _IMouseEvents prefixes. Each class is a plain
 * container whose constructor copies every parameter into a public field of the same name and
 * type, with no checks, defaults or conversions, so a handler reads exactly the values that were
 * passed in. The fields are public and writable, so any code holding an instance can change them
 * after construction. No class here shares state with another or depends on the order of calls.
 */
namespace AxWFICALib
{
    using System.Windows.Forms;
    using System.Security.Permissions;
    
    //
    // Source file for the _IICAClientEvents events sent by the ActiveX.
    //
    
    public class _IICAClientEvents_OnReadyStateChangeEvent
    {
        /// <summary>
        /// Stored as passed; any int is accepted, and no set of valid states is enforced here.
        /// </summary>
        public int lReadyState;

        public _IICAClientEvents_OnReadyStateChangeEvent(int lReadyState)
        {
            this.lReadyState = lReadyState;
        }
    }
    
    public class _IICAClientEvents_OnClickEvent
    {
        /// <summary>
        /// The four click values are stored independently; the constructor does not relate button,
        /// position or key mask to each other.
        /// </summary>
        public int mouseButton;
        public int posX;
        public int posY;
        public int keyMask;

        public _IICAClientEvents_OnClickEvent(int mouseButton, int posX, int posY, int keyMask)
        {
            this.mouseButton = mouseButton;
            this.posX = posX;
            this.posY = posY;
            this.keyMask = keyMask;
        }
    }
    
    public class _IICAClientEvents_OnChannelDataReceivedEvent
    {
        /// <summary>
        /// May hold null or an empty string, since the constructor assigns the argument without a
        /// check.
        /// </summary>
        public string channelName;

        public _IICAClientEvents_OnChannelDataReceivedEvent(string channelName)
        {
            this.channelName = channelName;
        }
    }
    
    public class _IICAClientEvents_OnWindowSizedEvent
    {
        /// <summary>
        /// The same wndType field appears in all six window event classes (created, sized, moved,
        /// hidden, displayed, destroyed), so a handler can relate events for one window kind by
        /// comparing it.
        /// </summary>
        public int wndType;
        /// <summary>
        /// Width and height are ints with no lower bound checked, so zero or negative sizes pass
        /// through unchanged.
        /// </summary>
        public int width;
        public int height;

        public _IICAClientEvents_OnWindowSizedEvent(int wndType, int width, int height)
        {
            this.wndType = wndType;
            this.width = width;
            this.height = height;
        }
    }
    
    public class _IICAClientEvents_OnWindowMovedEvent
    {
        public int wndType;
        public int xPos;
        public int yPos;

        public _IICAClientEvents_OnWindowMovedEvent(int wndType, int xPos, int yPos)
        {
            this.wndType = wndType;
            this.xPos = xPos;
            this.yPos = yPos;
        }
    }
    
    public class _IICAClientEvents_OnWindowCreatedEvent
    {
        /// <summary>
        /// Carries both the position found in the moved event and the size found in the sized event
        /// in one object.
        /// </summary>
        public int wndType;
        public int xPos;
        public int yPos;
        public int width;
        public int height;

        public _IICAClientEvents_OnWindowCreatedEvent(int wndType, int xPos, int yPos, int width, int height)
        {
            this.wndType = wndType;
            this.xPos = xPos;
            this.yPos = yPos;
            this.width = width;
            this.height = height;
        }
    }
    
    public class _IICAClientEvents_OnWindowDestroyedEvent
    {
        public int wndType;

        public _IICAClientEvents_OnWindowDestroyedEvent(int wndType)
        {
            this.wndType = wndType;
        }
    }
    
    public class _IICAClientEvents_OnWindowHiddenEvent
    {
        public int wndType;

        public _IICAClientEvents_OnWindowHiddenEvent(int wndType)
        {
            this.wndType = wndType;
        }
    }
    
    public class _IICAClientEvents_OnWindowDisplayedEvent
    {
        public int wndType;

        public _IICAClientEvents_OnWindowDisplayedEvent(int wndType)
        {
            this.wndType = wndType;
        }
    }
    
    public class _IICAClientEvents_OnDisconnectSessionsEvent
    {
        /// <summary>
        /// Held as a 64-bit long, unlike the int fields of the window and mouse events; the
        /// matching failed event below uses the same type, so one value can be compared across
        /// both.
        /// </summary>
        public long hCommand;

        public _IICAClientEvents_OnDisconnectSessionsEvent(long hCommand)
        {
            this.hCommand = hCommand;
        }
    }
    
    public class _IICAClientEvents_OnDisconnectSessionsFailedEvent
    {
        public long hCommand;

        public _IICAClientEvents_OnDisconnectSessionsFailedEvent(long hCommand)
        {
            this.hCommand = hCommand;
        }
    }
    
    public class _IICAClientEvents_OnLogoffSessionsEvent
    {
        public long hCommand;

        public _IICAClientEvents_OnLogoffSessionsEvent(long hCommand)
        {
            this.hCommand = hCommand;
        }
    }
    
    public class _IICAClientEvents_OnLogoffSessionsFailedEvent
    {
        /// <summary>
        /// Same field and type as the succeeding logoff event, so a handler can pair a failure with
        /// the request it belongs to by this value.
        /// </summary>
        public long hCommand;

        public _IICAClientEvents_OnLogoffSessionsFailedEvent(long hCommand)
        {
            this.hCommand = hCommand;
        }
    }
    
    public class _IICAClientEvents_OnSessionSwitchEvent
    {
        /// <summary>
        /// Keeps both the previous and the new session value, so a handler can tell which session
        /// was left without tracking it separately.
        /// </summary>
        public long hOldSession;
        public long hNewSession;

        public _IICAClientEvents_OnSessionSwitchEvent(long hOldSession, long hNewSession)
        {
            this.hOldSession = hOldSession;
            this.hNewSession = hNewSession;
        }
    }
    
    public class _IICAClientEvents_OnSessionEventPendingEvent
    {
        public long hSession;
        /// <summary>
        /// Stored alongside the session value with no range check.
        /// </summary>
        public int eventNum;

        public _IICAClientEvents_OnSessionEventPendingEvent(long hSession, int eventNum)
        {
            this.hSession = hSession;
            this.eventNum = eventNum;
        }
    }
    
    public class _IICAClientEvents_OnSessionAttachEvent
    {
        public long hSession;

        public _IICAClientEvents_OnSessionAttachEvent(long hSession)
        {
            this.hSession = hSession;
        }
    }
    
    public class _IICAClientEvents_OnSessionDetachEvent
    {
        public long hSession;

        public _IICAClientEvents_OnSessionDetachEvent(long hSession)
        {
            this.hSession = hSession;
        }
    }
    
    //
    // Source file for the _IMouseEvents events sent by the ActiveX.
    //
    
    public class _IMouseEvents_OnMouseDownEvent
    {
        /// <summary>
        /// Mouse down and mouse up carry identical fields in the same order but are separate
        /// classes, so each needs its own handler signature.
        /// </summary>
        public int buttonState;
        public int modifierState;
        public int xPos;
        public int yPos;

        public _IMouseEvents_OnMouseDownEvent(int buttonState, int modifierState, int xPos, int yPos)
        {
            this.buttonState = buttonState;
            this.modifierState = modifierState;
            this.xPos = xPos;
            this.yPos = yPos;
        }
    }
    
    public class _IMouseEvents_OnMouseUpEvent
    {
        public int buttonState;
        public int modifierState;
        public int xPos;
        public int yPos;

        public _IMouseEvents_OnMouseUpEvent(int buttonState, int modifierState, int xPos, int yPos)
        {
            this.buttonState = buttonState;
            this.modifierState = modifierState;
            this.xPos = xPos;
            this.yPos = yPos;
        }
    }
}
