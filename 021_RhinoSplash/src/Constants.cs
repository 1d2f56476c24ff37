/*
 * Holds one public, static, assignable DateTime shared across the splash code.
 */
using System;
namespace RhinoSplash
{
    public static class Constants
    {
        public static DateTime analyticEndDate =  new DateTime(2022, 10, 15);
    }
}
