namespace Sdmt
{
    /// <summary>
    /// Messaggio di cambio della riga del grid ricevuto dopo un cambio Edit
    /// </summary>
    public class ChangeGridRowMessage
    {
        #region Properties
        /// <summary>
        /// Untyped payload; receivers must cast it to the expected row type.
        /// </summary>
        public object Content { get; set; }
        #endregion
    }
}
