/*
 * Bundles one patient with its test rows, and defines the test row type that the context also
 * stores as Tables.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Web_Project.Model
{
    public class patientsandtests
    {
        public patient p { get; set; }
        public List<Table> t { get; set; }
    }

    public class Table
    {
        public int patient_test_id { get; set; }
        public int patient_id { get; set; }
        public int test_id { get; set; }
        public string test_name { get; set; }
        /// <summary>
        /// Null when a test row carries no rate.
        /// </summary>
        public Nullable<int> test_rate { get; set; }
    }
}
