using UnityEngine;

/// <summary>
/// An object that takes damage and is removed once its health runs out.
/// </summary>
public class Damageable : MonoBehaviour, IDamageable
{
    [SerializeField] private float health = 100f;

    public void TakeDamage(float amount)
    {
        health -= amount;
        if (health <= 0f)
        {
            Destroy(gameObject);
        }
    }
}
