using JALMELIO.Audio;

/// <summary>
/// The game's audio emitter: plays the named events of the object it is on (characters, sites,
/// activities) through the audio controller's hook map.
/// </summary>
public class AudioEmitter : BaseAudioEmitter
{
}
