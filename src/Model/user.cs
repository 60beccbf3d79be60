using System;
using System.Web;

namespace Web_Project.Model
{
    public class user
    {
        public int Id { get; set; }
        public string name { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        /// <summary>
        /// The answer to the recovery question, checked before a new password is set.
        /// </summary>
        public string fav_color { get; set; }
    }
}
