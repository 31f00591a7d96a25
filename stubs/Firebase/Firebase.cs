// Stand-in for Firebase, the analytics service: the dependency check answers Available and each
// logged event is printed as "analytics: <event> <parameter>=<value>".
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public static class FirebaseApp
    {
        public static Task<DependencyStatus> CheckDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name, string parameterName, string parameterValue) =>
            Console.WriteLine("analytics: " + name + " " + parameterName + "=" + parameterValue);
    }
}
