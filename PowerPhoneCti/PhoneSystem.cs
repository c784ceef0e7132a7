/*
 * Holds a phone system name in a mutable property; Name is null until set.
 */
namespace PowerPhoneCti
{
    public class PhoneSystem
    {
        private string _Name;

        public PhoneSystem() { }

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
    }
}
