/*
 * Exception type that carries only a message and adds no data of its own.
 */
using System;

namespace RestaurantApp
{
    public class UserException : Exception
    {
        public UserException(string message) : base(message)
        {

        }
    }
}
