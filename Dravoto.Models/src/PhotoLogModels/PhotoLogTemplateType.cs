namespace Dravoto.Models.PhotoLogModels
{
    /// <summary> Identifies a known photolog template type.  </summary>
    public enum PhotoLogTemplateType
    {
        /// <summary> An unknown, undefined, or unspecifed value. </summary>
        Undefined = 0,

        /// <summary> Identifies a runnable template. </summary>
        Runnable = 1,

        /// <summary> Identifies a cloneable template. </summary>
        Cloneable = 2,

        /// <summary> Identifies a importable template. </summary>
        Importable = 3,

        /// <summary> Identifies a configurable template. </summary>
        Configurable = 4
    }
}
