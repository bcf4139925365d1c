// Stand-in for UnityEngine's MonoBehaviour: lifecycle messages are found by name (EngineCore),
// coroutines by IEnumerator or method name, Invoke/InvokeRepeating by method name.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Lifecycle state kept by EngineCore: Awake sent, OnEnable sent (and no OnDisable since), Start sent.
        [NonSerialized] internal bool m_awoken;
        [NonSerialized] internal bool m_live;
        [NonSerialized] internal bool m_started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineCore.start_coroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = EngineCore.call(this, methodName, value == null ? new object[0] : new object[] { value }, true) as IEnumerator;
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return EngineCore.start_coroutine(this, routine, methodName);
        }

        public void StopCoroutine(string methodName)
        {
            EngineCore.stop_coroutines(this, methodName);
        }

        public void StopAllCoroutines()
        {
            EngineCore.stop_coroutines(this, null);
        }

        public void Invoke(string methodName, float time)
        {
            EngineCore.add_invoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineCore.add_invoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke(string methodName)
        {
            EngineCore.cancel_invokes(this, methodName);
        }
    }
}
