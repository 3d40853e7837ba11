/// <summary>
/// PlayMaker state action that puts the dragon controller into standby and finishes immediately.
/// </summary>
public class CityDragonStandbyBehaviour : CityDragonBehaviour
{
    public override void OnEnter()
    {
        Controller.StartStandby();
        Finish();
    }
}
