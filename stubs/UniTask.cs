// Stand-in for UniTask (Cysharp.Threading.Tasks): the awaits that the scripts make, on the engine
// stand-in's frame loop. A web request that doesn't succeed throws UnityWebRequestException.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public readonly struct UniTask
    {
        readonly Task task;
        UniTask(Task task) { this.task = task; }

        public TaskAwaiter GetAwaiter() => task.GetAwaiter();

        /// <summary>
        /// The ignoreTimeScale argument is ignored, and the wait runs on the stub's game time,
        /// which does not follow Time.timeScale. UniTask picks scaled or unscaled time by this
        /// flag.
        /// </summary>
        public static UniTask WaitForSeconds(float duration, bool ignoreTimeScale = false) => new UniTask(EngineHost.Delay(duration));

        /// <summary>Comes back on the next frame.</summary>
        public static UniTask Yield() => new UniTask(EngineHost.Delay(0));
    }

    public class UnityWebRequestException : Exception
    {
        public UnityWebRequestException(UnityWebRequest request) : base(request.error)
        {
            UnityWebRequest = request;
            ResponseCode = request.responseCode;
        }

        public UnityWebRequest UnityWebRequest { get; }
        public long ResponseCode { get; }
    }

    public static class UnityAsyncExtensions
    {
        public static TaskAwaiter<UnityWebRequest> GetAwaiter(this UnityWebRequestAsyncOperation operation) => Finish(operation).GetAwaiter();

        public static TaskAwaiter<UnityEngine.Object> GetAwaiter(this ResourceRequest request) => Finish(request).GetAwaiter();

        static async Task<UnityWebRequest> Finish(UnityWebRequestAsyncOperation operation)
        {
            await operation.completion.Task;
            if (operation.webRequest.result != UnityWebRequest.Result.Success) throw new UnityWebRequestException(operation.webRequest);
            return operation.webRequest;
        }

        static async Task<UnityEngine.Object> Finish(ResourceRequest request)
        {
            await request.completion.Task;
            return request.asset;
        }
    }
}
