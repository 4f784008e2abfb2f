/// <summary>
/// State of the Ted talk: whether the speaker was given a name.
/// </summary>
public class TedTalkGood
{
    #region Fields
    /// <summary>
    /// False by default, so a new instance starts without a name.
    /// </summary>
    private bool m_hasName;
    #endregion

    #region Properties
    public bool HasName { get => m_hasName; set => m_hasName = value; }
    #endregion
}
