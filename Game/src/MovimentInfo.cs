/// <summary>
/// Plain holder for a single float field named localization.
/// </summary>
public class MovimentInfo
{
    public float localization;
}
