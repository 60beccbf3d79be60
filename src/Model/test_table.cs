/*
 * Test row with id, name, optional rate and an availability flag kept as a string.
 */
using System;
using System.Web;

namespace Web_Project.Model
{
    public class test_table
    {
        public int test_id { get; set; }
        public string test_name { get; set; }
        public Nullable<int> test_rate { get; set; }
        public string isAvailable { get; set; }
    }
}
