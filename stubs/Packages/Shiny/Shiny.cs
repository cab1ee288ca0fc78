// Stand-in for Shiny (Shiny.Core, Shiny.Hosting.Maui): NotifyPropertyChanged, AccessState, the
// Android foreground-service delegate and the registrations the app's start makes.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Maui.Hosting;
using Shiny.Jobs;
using Shiny.Locations;

namespace Shiny
{
    public enum AccessState { Unknown, NotSupported, NotSetup, Disabled, Restricted, Denied, Available }

    /// <summary>Base for state objects that tell observers when a property changes.</summary>
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }

    /// <summary>Lets a GPS delegate fill in the notification of the Android foreground service.</summary>
    public interface IAndroidForegroundServiceDelegate
    {
        void Configure(AndroidX.Core.App.NotificationCompat.Builder builder);
    }

    public static class ServiceCollectionExtensions
    {
        /// <summary>Registers a job that is scheduled when the app starts.</summary>
        public static IServiceCollection AddJob(this IServiceCollection services, JobInfo jobInfo)
        {
            services.AddSingleton(jobInfo);
            return services;
        }

        /// <summary>Registers the delegate that receives the readings of the GPS listener.</summary>
        public static IServiceCollection AddGps<TDelegate>(this IServiceCollection services) where TDelegate : GpsDelegate
        {
            services.TryAddSingleton<TDelegate>();
            services.AddSingleton<GpsDelegate>(sp => sp.GetRequiredService<TDelegate>());
            return services;
        }

        /// <summary>Adds the job and GPS managers; registered jobs are scheduled when the app is built.</summary>
        public static MauiAppBuilder UseShiny(this MauiAppBuilder builder)
        {
            builder.Services.TryAddSingleton<IJobManager, JobManager>();
            builder.Services.TryAddSingleton<IGpsManager, GpsManager>();
            builder.Services.AddSingleton<IMauiInitializeService, ShinyStartup>();
            return builder;
        }

        sealed class ShinyStartup : IMauiInitializeService
        {
            public void Initialize(IServiceProvider services) => services.GetRequiredService<IJobManager>();
        }
    }
}
