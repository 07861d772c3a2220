// Stand-in for Unity's Addressables package, not the package: a key is a file under the data folder, and its
// load is done on the next frame.
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        internal int doneFrame;
        internal TObject result;

        public bool IsDone { get { return Time.frameCount >= doneFrame; } }

        public TObject Result { get { return IsDone ? result : default(TObject); } }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) where TObject : Object, new()
        {
            return new AsyncOperationHandle<TObject> { doneFrame = Time.frameCount + 1, result = Host.Load<TObject>(key.ToString()) };
        }
    }
}
