/*
 * Holds a class with only an empty constructor and no test methods, so it defines no tests.
 */
#region Using Directives


using NUnit.Framework;
using Moq;

using RalmeNex.Controller;
using RalmeNex.Models;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;

#endregion

namespace RalmeNex.Unit.Tests.Controllers
{
    public class UnhandeledExceptionControllerTests
    {
        public UnhandeledExceptionControllerTests()
        { }
    }
}
