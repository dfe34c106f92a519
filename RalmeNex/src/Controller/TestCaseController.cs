/*
 * Edits one test case delivered by the ShowTestCase bus message. View events add, edit, delete and
 * reorder entries in its TestSteps list in place, and saving publishes TestCaseUpdated after a
 * duplicate-name check against the suite last received through TestSuiteAvailable. ShowTestCase
 * has to arrive before any view event, because every step handler dereferences currentTestCase.
 */
using RalmeNex.Enums;
using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Models;
using RalmeNex.Views;
using System;
using System.Linq;

namespace RalmeNex.Controller
{
    public class TestCaseController : BaseController
    {
        private ITestCaseView view;
        /// <summary>
        /// Holds the instance carried by ShowTestCase, so the edits below change that object
        /// directly.
        /// </summary>
        private TestCase currentTestCase;
        private TestSuite suite;
        public TestCaseController(ITestCaseView view) : base(view)
        {
            this.view = view;

            Bus<ShowTestCase>.Instance.MessageRecieved += ShowTestCase;
            Bus<TestSuiteAvailable>.Instance.MessageRecieved += TestSuiteAvailable;

            view.RequestBack += View_RequestBack;
            view.RequestSave += View_RequestSave;
            view.StepDeleteRequested += View_StepDeleteRequested;
            view.StepUpRequested += View_StepUpRequested;
            view.StepDownRequested += View_StepDownRequested;
            view.StepEditRequested += View_StepEditRequested;
            view.RequestStepAdd += View_RequestStepAdd;
        }

        private void View_StepEditRequested(object sender, TestStepEventArgs e)
        {
            // A null Step means the edit created a new step, which is appended; otherwise the old
            // step is replaced at the same index, and a step not found in the list makes IndexOf
            // return -1, which RemoveAt rejects.
            if(e.Step == null)
            {
                currentTestCase.TestSteps.Add(e.UpdatedStep);
            }
            else
            {
                int index = currentTestCase.TestSteps.IndexOf(e.Step);
                currentTestCase.TestSteps.RemoveAt(index);
                currentTestCase.TestSteps.Insert(index, e.UpdatedStep);
            }
        }

        private void View_StepDownRequested(object sender, TestStepEventArgs e)
        {
            int index = currentTestCase.TestSteps.IndexOf(e.Step);

            // The last step cannot move down; for example, in three steps, index 1 is removed and
            // reinserted at 2, swapping it with its follower.
            if(index >= 0 && index < currentTestCase.TestSteps.Count - 1)
            {
                currentTestCase.TestSteps.Remove(e.Step);
                int newPosition = index + 1;
                currentTestCase.TestSteps.Insert(newPosition, e.Step);
            }
        }

        private void View_StepUpRequested(object sender, TestStepEventArgs e)
        {
            int index = currentTestCase.TestSteps.IndexOf(e.Step);

            // A step at index 0, or one not found (-1), is left where it is.
            if (index > 0)
            {
                currentTestCase.TestSteps.Remove(e.Step);
                int newPosition = index - 1;
                currentTestCase.TestSteps.Insert(newPosition, e.Step);
            }
        }

        private void TestSuiteAvailable(object sender, BusEventArgs<TestSuiteAvailable> e)
        {
            suite = e.Message.Suite;
        }

        /// <summary>
        /// Unlike the other step handlers, adding redisplays the whole case so the blank step shows
        /// up.
        /// </summary>
        private void View_RequestStepAdd(object sender, EventArgs e)
        {
            TestStep step = new TestStep();
            currentTestCase.TestSteps.Add(step);
            view.DisplayTestCase(currentTestCase);
        }

        private void View_StepDeleteRequested(object sender, TestStepEventArgs e)
        {
            currentTestCase.TestSteps.Remove(e.Step);
        }

        private void View_RequestSave(object sender, EventArgs e)
        {
            // Saving is blocked only when another suite case already has the entered name and that
            // name differs from the current one; keeping the case's own name passes, while
            // renaming "Login" to an existing "Checkout" shows the error.
            if (suite != null
                && suite.TestCases != null
                && suite.TestCases.Any(o => o.Name.Equals(view.TestCaseName))
                && !currentTestCase.Name.Equals(view.TestCaseName))
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorText = Resources.Texte.Test_Case_Exists,
                    ErrorTitle = Resources.Texte.Information
                });
            }
            else
            {
                // The view's name is copied onto the case only here, after the duplicate check.
                currentTestCase.Name = view.TestCaseName;
                Bus<TestCaseUpdated>.Instance.SendMessage(this, new TestCaseUpdated()
                {
                    TestCase = currentTestCase
                });
            }
        }

        private void View_RequestBack(object sender, EventArgs e)
        {
            Bus<NavigationItemChanged>.Instance.SendMessage(this, new NavigationItemChanged()
            {
                NavigationItem = NavigationItem.TESTSUITE
            });
        }

        private void ShowTestCase(object sender, BusEventArgs<ShowTestCase> e)
        {
            currentTestCase = e.Message.TestCase;
            view.DisplayTestCase(e.Message.TestCase);
            view.SetVisibility(true);
        }
    }
}
