/*
 * Describes one phone line, as listed by ICtiProvider.AvailableLines and chosen through
 * ActiveLine. All three properties can be set freely after the parameterless constructor. Until
 * then, Id is 0 and Name and ErrorMessage are null.
 */
namespace PowerPhoneCti
{
    public class Line
    {
        private int _Id;
        private string _Name;
        private string _ErrorMessage;

        public Line()
        {
        }

        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                _Id = value;
            }
        }

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
            set
            {
                _ErrorMessage = value;
            }
        }
    }
}
