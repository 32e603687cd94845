/*
 * Declares a class whose only member is an empty parameterless constructor.
 */
using System;

namespace CYMEVEL.Data.Random
{
    public class DataAnonymizer
    {
        public DataAnonymizer()
        {
        
        }

    }
}
