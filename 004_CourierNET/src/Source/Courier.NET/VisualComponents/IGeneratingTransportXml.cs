namespace CourierNETLib.VisualComponents
{
    /// <summary>
    /// умеет формировать транспортный XML
    /// </summary>
    public interface IGeneratingTransportXml
    {
        /// <summary>
        /// Returns the transport XML already encoded as bytes.
        /// </summary>
        byte[] generateTransportXml();
    }
}
