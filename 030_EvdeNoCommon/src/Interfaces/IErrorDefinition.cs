/*
 * Pairs an error id string with an error value from any enum type.
 */
using System;

namespace EvdeNo.Common.Interfaces
{
  public interface IErrorDefinition
  {
    string ErrorId { get; }
    Enum Error { get; }
  }
}
