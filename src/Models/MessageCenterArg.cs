/*
 * Pairs a screen number with a flag saying whether it is enabled.
 */
namespace fenrator.Models;

public class MessageCenterArg
{
    public int Screen { get; set; }
    public bool IsEnabled { get; set; }
}
