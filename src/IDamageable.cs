/// <summary>
/// Declares a contract for objects that accept a float damage amount.
/// </summary>
public interface IDamageable
{
    void TakeDamage(float amount);
}
