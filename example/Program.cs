// The host's part: the container, the scene root, and about two seconds of frames.
using System.Threading;
using UnityEngine;
using UniRx;
using Zenject;

DiContainer container = new DiContainer();
container.BindInstance(new GameObject(), "Root");
GameService game = container.Resolve<GameService>();
game.Initialize();

for(int frame = 0; frame < 120; frame++) {
    MainThreadDispatcher.Update(1f / 60);
    Thread.Sleep(1000 / 60);
}

Debug.Log("Earnings per second: " + game.TotalEarningsPerSecond.Value + ", viewers: " + game.Viewers.Value +
          ", total earned followers: " + game.TotalEarnedFollowers.Value);
