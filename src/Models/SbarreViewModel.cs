/*
 * Supplies a fixed list of nine bar options, each an image file name and a display label, through
 * an observable collection for binding.
 */
using System.Collections.ObjectModel;

namespace ZenbeRo.Models
{
    public class SbarreViewModel
    {
        private ObservableCollection<Sbarra> sbarreCollection;

        /// <summary>
        /// The class sends no property-change notice, so a binding will not see a replaced
        /// collection; only changes inside the current one are observed.
        /// </summary>
        public ObservableCollection<Sbarra> SbarreCollection
        {
            get { return sbarreCollection; }
            set { sbarreCollection = value; }
        }

        public SbarreViewModel()
        {
            sbarreCollection = new ObservableCollection<Sbarra>();

            // Added in this order, "Nessuna" is at index 0, and each image name's number matches
            // its position, 0 through 8.
            sbarreCollection.Add(new Sbarra() { Image = "sbarra_0.png", Name = "Nessuna" });
            sbarreCollection.Add(new Sbarra { Image = "sbarra_1.png", Name = "Corda" });
            sbarreCollection.Add(new Sbarra { Image = "sbarra_2.png", Name = "Fascia" });
            sbarreCollection.Add(new Sbarra { Image = "sbarra_3.png", Name = "Trazy Bar" });
            sbarreCollection.Add(new Sbarra { Image = "sbarra_4.png", Name = "Maniglia" });
            sbarreCollection.Add(new Sbarra { Image = "sbarra_5.png", Name = "Revolving Curl Bar" });
            sbarreCollection.Add(new Sbarra { Image = "sbarra_6.png", Name = "Sbarra Dritta" });
            sbarreCollection.Add(new Sbarra { Image = "sbarra_7.png", Name = "Sbarra V" });
            sbarreCollection.Add(new Sbarra { Image = "sbarra_8.png", Name = "Triangolo" });
        }
    }
}
