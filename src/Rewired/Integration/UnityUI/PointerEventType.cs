namespace Rewired.Integration.UnityUI {

    /// <summary>
    /// Specifies the type of input.
    /// </summary>
    public enum PointerEventType {
        /// <summary>
        /// Mouse Input
        /// </summary>
        Mouse = 0,
        /// <summary>
        /// Touch Input
        /// </summary>
        Touch = 1
    }
}
