/// <summary>
/// The engine oil (condition) of the car a vehicle info bar shows.
/// </summary>
public class OilChangeInfoBar : EngineOilItem
{
}
