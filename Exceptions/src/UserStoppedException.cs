using System;

namespace Exceptions
{
    // 사용자에 의한 중단된 경우 예외처리
    public class UserStoppedException : Exception
    {
        /// <summary>
        /// Implicitly calls base(), so no message or inner exception is carried.
        /// </summary>
        public UserStoppedException()
        {
        }
    }
}
