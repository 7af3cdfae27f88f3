/*
 * Turns four on-screen arrow controls into direction actions that repeat while held. Pointer-down
 * on a control sets a static pressed flag, fires the matching static action once and arms that
 * direction's timer; pointer-up clears the flag. Update counts each held direction's timer down by
 * frame time and, once it reaches zero or below, re-arms it and fires the action again. The flags
 * and actions are static, so other code can subscribe to OnLeft and the rest or read the flags
 * without holding a reference to this component.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public static class EventTriggerExtensions
{
    /// <summary>
    /// Each call appends a new Entry, so registering the same event type twice makes the listener
    /// run twice per event.
    /// </summary>
    public static void AddListener(this EventTrigger trigger, EventTriggerType eventType, Action<PointerEventData> listener)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = eventType;
        // The incoming BaseEventData is cast to PointerEventData before the listener runs; the
        // handlers below take BaseEventData, which accepts that argument.
        entry.callback.AddListener(data => listener((PointerEventData)data));
        trigger.triggers.Add(entry);
    }
}
public class ButtonSet : MonoBehaviour
{
    public EventTrigger btnUp, btnLeft, btnRight, btnDown;
    public static Action OnLeft, OnRight, OnUp, OnDown;
    /// <summary>
    /// Seconds between repeats while a button is held, and also the delay before the first repeat
    /// after the initial press.
    /// </summary>
    public const float buttonHoldInterval = 0.25f;

    public static bool DownPressed, LeftPressed, RightPressed, UpPressed;
    private float leftTimer;
    private float rightTimer;
    private float upTimer;
    private float downTimer;

    private void Start()
    {
        btnLeft.AddListener(EventTriggerType.PointerDown, OnLeftDown);
        btnLeft.AddListener(EventTriggerType.PointerUp, OnLeftUp);
        btnRight.AddListener(EventTriggerType.PointerDown, OnRightDown);
        btnRight.AddListener(EventTriggerType.PointerUp, OnRightUp);
        btnDown.AddListener(EventTriggerType.PointerDown, OnDownDown);
        btnDown.AddListener(EventTriggerType.PointerUp, OnDownUp);
        btnUp.AddListener(EventTriggerType.PointerDown, OnUpDown);
        btnUp.AddListener(EventTriggerType.PointerUp, OnUpUp);
    }

    private void OnLeftDown(BaseEventData e)
    {
        LeftPressed = true;
        // Arming the timer here makes the first repeat come one interval after the press rather
        // than on the next frame.
        leftTimer = buttonHoldInterval;
        OnLeft?.Invoke();
    }
    private void OnLeftUp(BaseEventData e)
    {
        LeftPressed = false;
    }
    private void OnRightDown(BaseEventData e)
    {
        RightPressed = true;
        rightTimer = buttonHoldInterval;
        OnRight?.Invoke();
    }
    private void OnRightUp(BaseEventData e)
    {
        RightPressed = false;
    }
    private void OnDownDown(BaseEventData e)
    {
        DownPressed = true;
        downTimer = buttonHoldInterval;
        OnDown?.Invoke();
    }
    private void OnDownUp(BaseEventData e)
    {
        DownPressed = false;
    }
    private void OnUpUp(BaseEventData e)
    {
        UpPressed = false;
    }
    private void OnUpDown(BaseEventData e)
    {
        UpPressed = true;
        upTimer = buttonHoldInterval;
        OnUp?.Invoke();
    }

    private void Update()
    {
        // while a button is held, repeat its action every buttonHoldInterval seconds
        if (LeftPressed)
        {
            if (leftTimer > 0)
            {
                // Example: with the 0.25 s interval at 60 fps (about 0.0167 s per frame), the
                // timer takes about 15 frames to reach zero, and the repeat fires on the frame
                // after that, so repeats come roughly every 16 frames, about 0.27 s apart.
                leftTimer -= Time.deltaTime;
            }
            else
            {
                leftTimer = buttonHoldInterval;
                OnLeft?.Invoke();
            }
        }
        else
        {
            // The next press re-arms the timer in OnLeftDown, so this reset only affects the value
            // held between presses.
            leftTimer = 0;
        }

        if (RightPressed)
        {
            if (rightTimer > 0)
            {
                rightTimer -= Time.deltaTime;
            }
            else
            {
                rightTimer = buttonHoldInterval;
                OnRight?.Invoke();
            }
        }
        else
        {
            rightTimer = 0;
        }

        if (UpPressed)
        {
            if (upTimer > 0)
            {
                upTimer -= Time.deltaTime;
            }
            else
            {
                upTimer = buttonHoldInterval;
                OnUp?.Invoke();
            }
        }
        if (DownPressed)
        {
            if (downTimer > 0)
            {
                downTimer -= Time.deltaTime;
            }
            else
            {
                downTimer = buttonHoldInterval;
                OnDown?.Invoke();
            }
        }
    }
}
