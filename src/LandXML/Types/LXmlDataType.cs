namespace Roadrunner.LandXML.Types
{
    /// <summary>
    /// Kind of content a selected LandXML file holds; each member's summary names what the file
    /// contains.
    /// </summary>
    public enum LXmlDataType
    {
        /// <summary>
        /// The selected LandXML file contains Alignments
        /// </summary>
        Alignments,
        /// <summary>
        /// The selected LandXML file contains Surfaces
        /// </summary>
        Surfaces
    }
}
