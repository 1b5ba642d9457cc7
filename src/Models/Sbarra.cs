/*
 * A plain data holder pairing an image file name with a display name, both set and read without
 * checks.
 */
namespace ZenbeRo.Models
{
    public class Sbarra
    {
        private string image;

        public string Image
        {
            get { return image; }
            set { image = value; }
        }

        private string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
