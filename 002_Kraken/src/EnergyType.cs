/// <summary>
/// Energy kinds, numbered as the server's userEnergy keys (2 is the healing energy).
/// </summary>
public enum EnergyType
{
	PVE = 1,
}
