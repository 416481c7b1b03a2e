public partial class OwnedCarsManager
{
    /// <summary>Whether the active car is in a good enough condition to take the damage of a race.</summary>
    public bool CheckCurrentCarCondition(int damage)
    {
        CarRecord car = GetCar(Profile.Instance.ActiveCarId);
        return car != null && car.condition.currentCondition > damage;
    }
}
