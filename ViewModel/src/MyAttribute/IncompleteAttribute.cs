/*
 * Marks any kind of code element with a message, and uses a fixed default text when the message is
 * missing or null.
 */
using System;

namespace ViewModel.MyAttribute
{
    [AttributeUsage(AttributeTargets.All)]
    public class IncompleteAttribute : Attribute
    {
        public string Message { get; }

        public IncompleteAttribute(string message = null)
        {
            if (message == null)
                Message = "此功能（成员）尚未被启用";
            else Message = message;
        }
    }
}
