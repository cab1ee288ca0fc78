/*
 * Carries an authentication token string under the lowercase property name token.
 */
using System.ComponentModel.DataAnnotations.Schema;

using Newtonsoft.Json;

namespace fenrator.Models;

public class Authentication
{
    public string token { get; set; }
}
