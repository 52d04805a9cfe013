/*
 * An application exception that carries only a message string.
 */
using System;

namespace garderen.Domain
{
	public class GarderenException : Exception
	{
		public GarderenException(string message) : base(message)
		{
		}
	}
}
