using System;
using System.Collections.Generic;
using UnityEngine;

// Passes on the frame's touches, one TouchResult a touch, each frame there are any. The Boot scene holds it and it
// stays across scene loads.
public class InputManager : MonoBehaviour
{
    public static event Action<List<TouchResult>> OnTouchResultEvent;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        if (Input.touchCount == 0 || OnTouchResultEvent == null)
        {
            return;
        }
        List<TouchResult> touch_results = new List<TouchResult>();
        for (int i = 0; i < Input.touchCount; ++i)
        {
            touch_results.Add(new TouchResult(Input.GetTouch(i)));
        }
        OnTouchResultEvent(touch_results);
    }
}
