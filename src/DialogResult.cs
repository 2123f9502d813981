/// <summary>
/// Result of a native or rate-us dialog. The value is saved as RATE_US_STATUS, where 3 (REMIND)
/// means the rate-us prompt may show again.
/// </summary>
public enum DialogResult
{
    YES,
    NO,
    RATED,
    REMIND,
    DECLINED
}
