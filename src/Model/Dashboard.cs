/*
 * Pairs one patient with an integer amount; it is not a mapped database set.
 */
using System.Web;

namespace Web_Project.Model
{
    public class dashboard
    {
        public patient p { get; set; }
        public int amount { get; set; }
    }
}
