/*
 * Pairs a token with an error message and its details.
 */
namespace fenrator.Models;

public class Error
{
    public string? token { get; set; }
    public string? errorMessage { get; set; }
    public string? details { get; set; }
}
