/// <summary>
/// The four power-ups the gameplay can offer: hint, time, skip and remove.
/// </summary>
public enum PowerupType
{
    Hint,
    Time,
    Skip,
    Remove
}
