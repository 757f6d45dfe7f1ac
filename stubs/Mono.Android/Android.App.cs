// Stand-in for Mono.Android (Xamarin.Android): Android.App — activities launched as Android launches them,
// the application context, pending intents and the manifest attributes.
using System;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : Context
    {
        public Window Window { get; } = new Window();

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        bool created;

        // what Android calls when it creates the activity; subclasses do their set-up here and call it
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            created = true;
        }

        // As Android does: creates the activity, takes the orientation its [Activity] asks for and calls
        // OnCreate with no saved state (a first launch), which must call through to the base.
        public static Activity Launch(Type activityType)
        {
            Activity activity = (Activity)Activator.CreateInstance(activityType);
            ActivityAttribute declared = activityType.GetCustomAttribute<ActivityAttribute>();
            if (declared != null)
                activity.RequestedOrientation = declared.ScreenOrientation;
            activity.OnCreate(null);
            if (!activity.created)
                throw new InvalidOperationException("Activity " + activityType.Name + " did not call through to base.OnCreate()");
            return activity;
        }

        public static T Launch<T>() where T : Activity
        {
            return (T)Launch(typeof(T));
        }

        // launches the app's activity declared MainLauncher, as the home screen's icon does
        public static Activity LaunchMain(Assembly app)
        {
            return Launch(app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
        }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        internal readonly Intent intent;

        PendingIntent(Intent intent)
        {
            this.intent = intent;
        }

        // the broadcast of this intent that another part of the system will send for the app
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, int flags)
        {
            return new PendingIntent(intent);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class UsesFeatureAttribute : Attribute
    {
        public UsesFeatureAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
