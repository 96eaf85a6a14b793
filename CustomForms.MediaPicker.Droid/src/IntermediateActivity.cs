using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace CustomForms.MediaPicker.Droid
{
  /// <summary>
  /// Starts an intent for a result from an activity of its own and hands the result back as a task: canceled
  /// when the other app returns no result, else the result intent (an empty one when the app sends none).
  /// </summary>
  [Activity]
  public class IntermediateActivity : Activity
  {
    const string IdExtra = "intermediate_id";
    const string IntentExtra = "intermediate_intent";
    const string RequestCodeExtra = "intermediate_request_code";

    static readonly ConcurrentDictionary<string, (TaskCompletionSource<Intent> Done, Action<Intent> OnCreate, Action<Intent> OnResult)> pending =
      new ConcurrentDictionary<string, (TaskCompletionSource<Intent>, Action<Intent>, Action<Intent>)>();

    string id;

    public static Task<Intent> StartAsync(Intent intent, int requestCode, Action<Intent> onCreate = null, Action<Intent> onResult = null)
    {
      var activity = Xamarin.Essentials.Platform.CurrentActivity
        ?? throw new MediaPickerException("Current activity was not found");
      var id = Guid.NewGuid().ToString("N");
      var done = new TaskCompletionSource<Intent>(TaskCreationOptions.RunContinuationsAsynchronously);
      pending[id] = (done, onCreate, onResult);

      var start = new Intent(activity, typeof(IntermediateActivity));
      start.PutExtra(IdExtra, id);
      start.PutExtra(IntentExtra, intent);
      start.PutExtra(RequestCodeExtra, requestCode);
      activity.StartActivity(start);
      return done.Task;
    }

    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      id = Intent.GetStringExtra(IdExtra);
      // A recreated activity (savedInstanceState set) has already started the intent.
      if (savedInstanceState != null || !pending.TryGetValue(id, out var task))
        return;
      var actual = (Intent)Intent.GetParcelableExtra(IntentExtra);
      task.OnCreate?.Invoke(actual);
      StartActivityForResult(actual, Intent.GetIntExtra(RequestCodeExtra, 0));
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
      base.OnActivityResult(requestCode, resultCode, data);
      if (pending.TryRemove(id, out var task))
      {
        if (resultCode == Result.Canceled)
          task.Done.TrySetCanceled();
        else
        {
          try
          {
            data ??= new Intent();
            task.OnResult?.Invoke(data);
            task.Done.TrySetResult(data);
          }
          catch (Exception e)
          {
            task.Done.TrySetException(e);
          }
        }
      }
      Finish();
    }
  }
}
