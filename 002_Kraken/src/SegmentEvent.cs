/// <summary>
/// An event record with an id, a numeric type, payload data and an integer timestamp.
/// </summary>
public class SegmentEvent {
  public int id;
  public int type;

  public SegmentEventData data;

  public int timestamp;

}
