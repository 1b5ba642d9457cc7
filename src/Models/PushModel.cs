/*
 * Declares an empty model class with only a parameterless constructor.
 */
namespace ZenbeRo.Models
{
    class PushModel
    {
        public PushModel()
        {

        }
    }
}
