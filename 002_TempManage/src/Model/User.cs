/*
 * Holds one user account: login name and password, full name and job, a failed-login counter with
 * a lock flag, Unix times of the last password change, last login and creation, permission and
 * endorsement arrays, and a delete flag. The constructor creates an ordinary, unlocked, undeleted
 * user whose three timestamps all come from the current local time.
 */
using System;
using TempManage.Utils;

namespace TempManage.Model
{
    /// <summary>
    /// Model class for user.
    /// </summary>
    public class User
    {
        /// <summary>
        /// Get or set ID.
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// Get or set UserType.
        /// </summary>
        public UserType UserType { get; set; }
        /// <summary>
        /// Get or set a name.
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// Get or set a password.
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Get or set a full name.
        /// </summary>
        public string FullName { get; set; }
        /// <summary>
        /// Get or set a job.
        /// </summary>
        public string Job { get; set; }
        /// <summary>
        /// Get or set failed login count.
        /// </summary>
        public int FailedCount { get; set; }
        /// <summary>
        /// Get or set locked flag.
        /// </summary>
        public bool IsLocked { get; set; }
        /// <summary>
        /// Get or set LastUpdatePassword, epoch time.
        /// </summary>
        public long LastUpdatePassword { get; set; }
        /// <summary>
        /// Get or set LastLoginTime, epoch time.
        /// </summary>
        public long LastLoginTime { get; set; }
        /// <summary>
        /// Get or set Permission.
        /// </summary>
        public int[] Permissions { get; set; }
        
        /// <summary>
        /// Get or set endorsement.
        /// </summary>
        public int[] Endorsements { get; set; }

        /// <summary>
        /// Get or set CreatedTime, epoch time.
        /// </summary>
        public long CreateTime { get; set; }
        /// <summary>
        /// Get or set delete flag. 0 : undeleted, 1 : deleted.
        /// </summary>
        public int IsDelete { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public User()
        {
            // Starts the account as an ordinary user with no failed logins and not locked.
            ID = 0;
            UserType = UserType.User;
            FailedCount = 0;
            IsLocked = false;
            // Each timestamp reads DateTime.Now separately through DateTimeUtil.GetTimestamp. The
            // three values can therefore differ slightly from each other.
            LastUpdatePassword = DateTimeUtil.GetTimestamp(DateTime.Now);
            LastLoginTime = DateTimeUtil.GetTimestamp(DateTime.Now);
            // Six permission slots, all starting at 0. Code that reads Permissions by position
            // expects at least these six entries.
            Permissions = new int[] { 0, 0, 0, 0, 0, 0 };
            // Endorsements starts as null, not as an empty array. Check for null before reading
            // its length or indexing it.
            Endorsements = null;

            CreateTime = DateTimeUtil.GetTimestamp(DateTime.Now);
            IsDelete = 0;
        }
    }
}
