/*
 * Defines an asynchronous callback signature that takes an exception and yields a bool.
 */
using System;
using System.Threading.Tasks;

namespace EltaTia
{
    public delegate Task<bool> OnApiAgentErrorDelegate(Exception exception);
}
