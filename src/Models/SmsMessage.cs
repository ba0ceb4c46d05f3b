/*
 * A message as the search call returns it: number, text and send time.
 */
namespace QuavoRix.WinUI.Models;

public class SmsMessage
{
    public string PhoneNumber { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public DateTime DateSent { get; set; }
}
