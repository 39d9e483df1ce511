/*
 * Holds one registered MainViewModel and moves its Content through a stack of earlier views.
 * ChangeView pushes the current content and shows the new view, and BackView pops and shows the
 * last one, restarting an upload view when needed. RegisterWorkspace must run first, since both
 * methods use the stored workspace.
 */
using System;
using PublishingManager5.Properties;

namespace PublishingManager5.Tool
{
  public class SiteService
    {
       static MainViewModel _Workspace;
       public static void RegisterWorkspace(MainViewModel workspace)
       {
           _Workspace = workspace;
       }

       // Carry out the logic of changing views here,
       // and bind the Content property of MainWindow.xaml
       // to the Content property in WorkspaceViewModel.
       public static void ChangeView(Object viewModel)
       {
           // Switch views.   
           if (_Workspace.Content != null)
           {
               // Reached only when content exists; with null content the call leaves the view
               // unchanged.
               _Workspace.ViewStack.Push(_Workspace.Content);
               _Workspace.Content = viewModel;
           }
       }

       public static bool BackView()
       {
           if (_Workspace.ViewStack.Count > 0)
           {
               object viewModel = _Workspace.ViewStack.Pop();
               _Workspace.Content = viewModel;

               if (viewModel is UploadViewModel)
               {
                   UploadViewModel uploadVM = viewModel as UploadViewModel;

                   // A paused upload is resumed on return only when its SecondsLeft countdown is
                   // zero, with the pause and resume buttons swapped first.
                   if (uploadVM.UploadProcess.Status.State == ParallelProcessState.Paused)
                   {
                       if (uploadVM.SecondsLeft == 0)
                       {
                           uploadVM.ShowPause = true;
                           uploadVM.ShowResume = false;
                           uploadVM.ResumeCommand.Execute(null);
                       }
                   }
                   else if (uploadVM.UploadProcess.Status.State == ParallelProcessState.Idle)
                   {
                       // An upload that has not yet run starts on return unless the StartPaused
                       // setting is on.
                       if (!Settings.Default.StartPaused)
                       {
                           uploadVM.Run();
                       }
                   }
               }
               // Returns true whenever a view was popped and shown, whatever its type.
               return true;
           }
           else
               return false;
       }

    }
}
