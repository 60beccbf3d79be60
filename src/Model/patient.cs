/*
 * Patient record stored through the context's patients set; the Required messages appear during
 * MVC model validation when name, age or phone is missing.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace Web_Project.Model
{
    public class patient
    {
        public int patient_Id { get; set; }
        [Required(ErrorMessage= "Patient's Name is required")]
        public string patient_name { get; set; }
        public string patient_gender { get; set; }
        [Required(ErrorMessage = "Patient's Age is required")]
        public Nullable<int> patient_age { get; set; }
        [Required(ErrorMessage = "Patient's Phone# is required")]
        [DataType(DataType.PhoneNumber)]
        public string patient_phone { get; set; }
        /// <summary>
        /// Held as plain text, so no date parsing or format check is applied.
        /// </summary>
        public string date { get; set; }
        public int addedby { get; set; }
    }
}
