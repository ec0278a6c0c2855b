/*
 * Wraps a given string in a fixed labeled prefix through String.Format.
 */
using System;


namespace Demo
{
    public class DemoClass
    {
        public static String demoFun(String demoParameter)
        {
            return string.Format("Demo Content: {0}", demoParameter);
        }
    }
}
