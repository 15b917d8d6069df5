/*
 * Result of a command: code, name, message and an attached object of any type.
 */
using System;

namespace GroupOffice.Common
{
  public class CommandResultTO
  {
    public string code { get; set; }
    public string name { get; set; }
    public string message { get; set; } 
    public Object obj { get; set; }
  }
}
