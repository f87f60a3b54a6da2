/*
 * One contact as exchanged with phonebook connectors through GetList, Search, CreateEntry and
 * UpdateEntry. Numbers has no initializer, so it is null until set. Source defaults to Other, the
 * first DataSourceType member.
 */
using System.Collections.Generic;

namespace PluginBase
{
  public class PhonebookEntry
  {
    public List<PhoneNumber> Numbers { get; set; }
    public string Address1 { get; set; }
    public string Address2 { get; set; }
    public string City { get; set; }
    public string Company { get; set; }
    public int CustomerID { get; set; }
    public string DisplayAs { get; set; }
    public string Firstname { get; set; }
    public string Lastname { get; set; }
    public string Notes { get; set; }
    public string Id { get; set; }
    public string PostalCode { get; set; }
    public string ImAddress { get; set; }
    public string Email { get; set; }
    public DataSourceType Source { get; set; }
    public string SourceId { get; set; }
  }
}
