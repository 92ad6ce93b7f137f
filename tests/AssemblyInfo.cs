// The Unity stand-in's engine (frame loop, scenes, time) is static: tests that touch it run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
