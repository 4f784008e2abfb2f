namespace Rewired {

    /// <summary>
    /// Flight pedals template interface.
    /// </summary>
    public interface IFlightPedalsTemplate : IControllerTemplate {

        /// <summary>
        /// Flight: Pedal - Left
        /// </summary>
        IControllerTemplateAxis leftPedal { get; }

        /// <summary>
        /// Flight: Pedal - Right
        /// </summary>
        IControllerTemplateAxis rightPedal { get; }

        /// <summary>
        /// Flight: Slide
        /// </summary>
        IControllerTemplateAxis slide { get; }
    }
}
