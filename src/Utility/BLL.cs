/*
 * Base for the logic-layer classes. Each instance holds the current user and one OperationResult:
 * subclasses write to it through the protected field, and callers read it through
 * LastOperationResult. HiException carries such a result and uses its Farsi message as the
 * exception text.
 */
using ALSARIA.Entity;

namespace ALSARIA.Utility
{
    /// <summary>
    /// پایه همه کلاسهای لایه منطق: کاربر جاری و نتیجه آخرین عملیات
    /// </summary>
    public class BLL
    {
        public BLL(CurrentUserView currentUser)
        {
            CurrentUser = currentUser;
            // Every instance starts with an empty result whose IsSuccess is false until a subclass
            // sets it.
            res = new OperationResult();
        }

        public CurrentUserView CurrentUser { get; set; }

        protected OperationResult res;

        public OperationResult LastOperationResult
        {
            get { return res; }
        }
    }

    public class OperationResult
    {
        public string FarsiMessage { get; set; }
        public string EnglishMessage { get; set; }
        public bool IsSuccess { get; set; }
    }

    public class HiException : System.Exception
    {
        public HiException(OperationResult result)
            : base(result.FarsiMessage)
        {
            Result = result;
        }

        public OperationResult Result { get; private set; }
    }
}
