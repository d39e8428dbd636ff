/*
 * Measures how fast this transform moves by comparing its position with where it was on the
 * previous physics step. It then raises EventPostAnchorUpdate with the step length, so listeners
 * see a fresh Velocity. The very low execution order makes this FixedUpdate run before those of
 * scripts with a higher order.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

namespace GARTADOR.Player
{
    [DefaultExecutionOrder(-10000000)]
    public class PickupAnchorController : SerializedMonoBehaviour
    {
        public event Action<float> EventPostAnchorUpdate;

        public Vector3 Velocity { get; private set; }

        public Vector3 Position => transform.position;
        public Vector3 Forward => transform.forward.normalized;
        public Quaternion Rotation => transform.rotation;

        private Vector3 PreviousPosition;

        private void Awake()
        {
            PreviousPosition = transform.position;
        }

        private void FixedUpdate()
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step. A 0.1 unit move over a
            // 0.02 s step therefore gives 5 units/s.
            Velocity = (Position - PreviousPosition) / Time.deltaTime;
            PreviousPosition = Position;

            EventPostAnchorUpdate?.Invoke(Time.deltaTime);
        }
    }
}
