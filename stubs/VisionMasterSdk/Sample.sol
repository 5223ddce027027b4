# Sample solution for the VisionMaster stand-in: flow | image source module | threshold
Flow1|Image Source1|128
