/*
 * Carries motherboard identification text (serial, description, maker, product, status) as plain
 * settable strings.
 */
namespace AgentsDashboard.Models.Info

{
  public class MotherBoardInfoModel
  {
    #region Properties
    public string SerialNumber { get; set; }

    public string Description { get; set; }

    public string Manufacturer { get; set; }

    public string Product { get; set; }

    public string Status { get; set; }

    #endregion Properties
  }
}
