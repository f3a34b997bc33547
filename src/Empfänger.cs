/*
 * Describes one report recipient: a display label, a mail address and the software whose version
 * and log files go with it. ToString supplies the text the combo box shows.
 */
namespace NorvoLin
{
    public class Empfänger
    {
        public enum eSoftware
        {
            GEORG,
            GEO
        }

        public eSoftware Software 
        {
            get;
            set;
        }

        public string Bezeichnung
        {
            get;
            set;
        }

        public string Email
        {
            get;
            set;
        }

        public override string ToString()
        {
            return Bezeichnung;
        }
    }
}
