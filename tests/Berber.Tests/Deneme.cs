using Berber;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Xunit.Abstractions;
namespace Berber.Tests {
public class Deneme {
  readonly ITestOutputHelper o; public Deneme(ITestOutputHelper o) { this.o = o; }
  [Fact] public void Kes() {
    var oyun = Dunya.Kur();
    var sw = System.Diagnostics.Stopwatch.StartNew();
    Dunya.Sur(5f);
    o.WriteLine($"bos 300 kare {sw.ElapsedMilliseconds} ms"); sw.Restart();
    for (int i = 0; i < 20; i++) oyun.Maske.Uzat(oyun.Maske.KafaMerkez, 10f, 1f, 0f);
    o.WriteLine($"20 tam uzat {sw.ElapsedMilliseconds} ms"); sw.Restart();
    for (int i = 0; i < 200; i++) oyun.Maske.Kes(oyun.Maske.KafaMerkez + Vector3.up * 0.1f, 0.019f, 0f, 0.3f);
    o.WriteLine($"200 kucuk kes {sw.ElapsedMilliseconds} ms"); sw.Restart();
    for (int i = 0; i < 200; i++) Physics.Raycast(oyun.Maske.KafaMerkez + Vector3.up, Vector3.down, out var h, 2f, 1 << 6);
    o.WriteLine($"200 isin {sw.ElapsedMilliseconds} ms"); sw.Restart();
  }
}}
