/*
 * Result of saving a service edit: an entry with its messages, an optional revert object holding
 * order, category and times, and nested resource entries of the same type.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Newtonsoft.Json;

  public class ServiceEditSaveMessageModel : ServiceEditMessage
  {
    public ServiceEditSaveMessageModel(int id, string categoryName, int bookingId)
    {
      this.Id = id;
      this.Description = categoryName;
      this.BookingId = bookingId;
      this.Messages = new List<string>();
      this.Resources = new List<ServiceEditSaveMessageModel>();
    }

    public ServiceEditSaveMessageModel()
    {
      this.Messages = new List<string>();
      this.Resources = new List<ServiceEditSaveMessageModel>();
    }

    public int Id { get; set; }

    public string Description { get; set; }

    public int BookingId { get; set; }

    public RevertObjectModel RevertObject { get; set; }

    public List<string> Messages { get; set; }

    public bool HasMessages
    {
      get
      {
        // True when this entry or any direct child in Resources has a message; grandchildren are
        // not checked, and both lists must be non-null or this throws.
        return this.Messages.Count > 0 || this.Resources.Any(r => r.Messages.Count > 0);
      }
    }

    public IList<ServiceEditSaveMessageModel> Resources { get; set; }
  }

  public class RevertObjectModel
  {
    public int ServiceOrderId { get; set; }

    public int CategoryId { get; set; }

    public DateTime Start { get; set; }

    public DateTime End { get; set; }
  }
}
