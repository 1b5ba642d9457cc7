namespace ZenbeRo.Models
{
    /// <summary>
    /// Holds no data or behaviour; only a parameterless constructor exists.
    /// </summary>
    class PushModel
    {
        public PushModel()
        {

        }
    }
}
