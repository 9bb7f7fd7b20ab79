/*
 * Groups ID.me subgroup names as string constants in nested classes, one class per group. Only
 * Military and Employee define values, and the other groups are empty holders. Every class can be
 * instantiated but holds no state.
 */
namespace Calrara.Sdk.Models.V1
{
    public class IdMeSubgroup
    {
        public IdMeSubgroup()
        {
        }

        public class Military
        {
            /// <summary>
            /// Values are the exact text, e.g. Military.Veteran is "Veteran", so comparisons are
            /// case-sensitive under ordinary string equality.
            /// </summary>
            public const string ServiceMemeber = "Service Member";
            public const string Veteran = "Veteran";
            public const string Retiree = "Retiree";
            public const string MilitarySpouse = "Military Spouse";
            public const string MilitaryFamily = "Military Family";
            public const string ServiceMemberForCanada = "Service Member for Canada";
            public const string VeteranForCanada = "Veteran for Canada";
            public const string RetireeForCanada = "Retiree for Canada";
            public const string CAFDependent = "CAF Dependent";

            public Military() { }
        };

        public class GovernmentEmployee
        {
            public GovernmentEmployee() { }
        }

        public class FirstResponder
        {
            public FirstResponder() { }
        }

        public class Teacher
        {
            public Teacher() { }
        }

        public class Employee
        {
            public const string IDme = "ID.me";

            public Employee() { }
        }
    }
}
