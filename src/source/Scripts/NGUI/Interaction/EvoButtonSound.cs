/*
 * Plays the configured button sound through SoundController when the NGUI hover, press or click
 * message chosen by trigger reaches this object. Each handler first checks that the component is
 * enabled and that the event's direction matches trigger, so one trigger value makes sound on only
 * one kind of event.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Button Sound")]
public class EvoButtonSound : MonoBehaviour
{
    public enum Trigger
    {
        OnPress,
        OnMouseOver,
        OnMouseOut,
        OnClick,
        OnRelease,
    }

    public Trigger trigger;
    public SoundController.ButtonSound sound;

    void OnHover(bool isOver)
    {
        if (enabled)
        {
            if ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut))
            {
                SoundController.I.PlayButtonSound(sound);
            }
        }
    }

    void OnPress(bool isPressed)
    {
        if (enabled)
        {
            if ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))
            {
                SoundController.I.PlayButtonSound(sound);
            }
        }
    }

    void OnClick()
    {
        if (enabled && trigger == Trigger.OnClick)
        {
            SoundController.I.PlayButtonSound(sound);
        }
    }
}
