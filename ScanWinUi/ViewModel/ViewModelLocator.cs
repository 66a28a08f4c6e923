/*
 * Builds a dependency-injection container that supplies view models and services to XAML, using
 * design-time data for the computer service when running inside the designer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using ScanWinUi.Components.TaskScheduler;
using ScanWinUi.Design;
using ScanWinUi.Helpers;
using ScanWinUi.Model;

namespace ScanWinUi.ViewModel
{
   public class ViewModelLocator
   {
      public ViewModelLocator()
      {
         serviceCollection = new ServiceCollection();

         if (IsInDesignMode)
         {
            serviceCollection.AddScoped<IComputersService, DesignComputersService>();
         }
         else
         {
            serviceCollection.AddScoped<IComputersService, ComputersService>();
         }

         serviceCollection.AddScoped<IDialogService, DialogService>();
         // Scoped registrations resolved from the root provider, with no scope created, are cached
         // there, so Main and TaskScheduler return the same instance for the life of this locator.
         serviceCollection.AddScoped<MainViewModel>();
         serviceCollection.AddScoped<ITaskSchedulerViewModel, TaskSchedulerViewModel>();

         serviceProvider = serviceCollection.BuildServiceProvider();
      }

      public MainViewModel Main => serviceProvider.GetService<MainViewModel>();

      public ITaskSchedulerViewModel TaskScheduler => serviceProvider.GetService<ITaskSchedulerViewModel>();

      /// <summary>
      /// Returns null if the application resources hold no ViewModelLocator under the Locator key.
      /// </summary>
      public static ViewModelLocator Instance => Application.Current.Resources["Locator"] as ViewModelLocator;

      /// <summary>
      /// Field initializers run before the constructor body, so this value is already set when the
      /// constructor reads it.
      /// </summary>
      private readonly bool             IsInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
      private readonly ServiceCollection serviceCollection; 
      private readonly IServiceProvider serviceProvider; 
   }
}
