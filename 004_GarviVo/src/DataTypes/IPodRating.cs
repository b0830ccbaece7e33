/*
 * A track rating as the iPod database stores it: 0-100 in steps of 20, which is also iTunes'
 * scale. Ratingnum gives the number of stars (0-5).
 */
namespace GarviVo.DataTypes
{
    public class IPodRating
    {
        private uint _rating;

        public IPodRating(uint rating)
        {
            _rating = rating;
        }

        public uint ITunesRating
        {
            get { return _rating; }
        }

        public int Ratingnum
        {
            get { return (int)(_rating / 20); }
        }

        public override string ToString()
        {
            return new string('*', Ratingnum);
        }
    }
}
