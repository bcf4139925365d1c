// Stand-in for EZ GUI's UIButton: a tappable control; every tap is also reported to the callback
// registered with register_button_pressed_delegate.
using UnityEngine;

public class UIButton : ControlBase
{
    public delegate void ButtonPressedDelegate(GameObject button);

    private static ButtonPressedDelegate s_button_pressed;

    // Sets the one callback told of every button tap (a later registration replaces it).
    public static void register_button_pressed_delegate(ButtonPressedDelegate del)
    {
        s_button_pressed = del;
    }

    protected override void on_tap()
    {
        if (s_button_pressed != null)
        {
            s_button_pressed(gameObject);
        }
    }
}
