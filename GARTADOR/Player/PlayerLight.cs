using UnityEngine;

namespace GARTADOR.Player
{
    /// <summary>
    /// The light ball thrown by <see cref="PlayerLightballThrower"/>. The charge of a throw shows on its light.
    /// </summary>
    public class PlayerLight : MonoBehaviour
    {
        [field: SerializeField]
        public Rigidbody Rigidbody { get; private set; }

        [SerializeField]
        private Light Light;
        [SerializeField]
        private float Intensity = 1f;
        [SerializeField]
        private float ChargedIntensity = 4f;

        /// <summary>
        /// The light resets to the base intensity when a throw begins and again when it ends.
        /// </summary>
        public void BeginThrowing()
        {
            Light.intensity = Intensity;
        }

        public void ChargingForThrow(float progress)
        {
            // Mathf.Lerp clamps progress to 0..1. With the defaults, progress 0.5 gives 2.5.
            Light.intensity = Mathf.Lerp(Intensity, ChargedIntensity, progress);
        }

        public void EndThrown()
        {
            Light.intensity = Intensity;
        }
    }
}
