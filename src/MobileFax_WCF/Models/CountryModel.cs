/*
 * Pairs a country's display name with its prefix string.
 */
using System;

namespace MobileFax_WCF.Models
{
    public class CountryModel
    {
        public String CountryName {  get; set; }
        public String CountryPrefix { get; set; }
    } 
}
