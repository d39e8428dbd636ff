/*
 * Describes a hit (its kind, contact point, normal, direction, push force, struck object and
 * damage) delivered to receivers through TriggerHit.
 */
using UnityEngine;

public struct HitData
{
    public HitType type;
    public Vector3 position;
    public Vector3 normal;
    public Vector3 direction;
    public float physicalForceMagnitude;
    public GameObject hitGameObject;
    public float damage;
}

public enum HitType
{
    Default,
    Explosive
}

public interface IHitReceiver
{
    GameObject gameObject { get; }

    void TriggerHit(GameObject instigator, HitData data);
}
